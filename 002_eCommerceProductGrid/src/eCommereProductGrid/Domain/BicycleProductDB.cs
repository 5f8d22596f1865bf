/*
 * Reads bicycle products through stored procedures on the BicycleDatabase connection string. It
 * returns a total count, one sorted page of grid rows turned into BicycleProduct objects, and the
 * raw detail rows for one product. Each method opens its own connection inside a using block, so
 * the connection is closed when the method leaves, even on an exception. GetBicycleGridDetails
 * takes the sort, start row and row count that ObjectDataSource paging passes. CountBicycles
 * supplies the total that the grid's results label shows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Web.Configuration;

namespace eCommereProductGrid.Domain
{
    public class BicycleProductDB
    {
        #region Public Methods

        public static int CountBicycles()
        {
            int row_count = 0;

            string connection_string =
                WebConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString;
            using (SqlConnection connection = new SqlConnection(connection_string))
            {
                SqlCommand command = connection.CreateCommand();
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "CountBicycleProducts";
                connection.Open();
                // The cast needs the procedure to return an int as its first value; a null or any
                // other type throws here.
                row_count = (int)command.ExecuteScalar();
            }

            return row_count;
        }

        /// <summary>
        /// Marked as a select method for data source controls. The start row and maximum rows are
        /// row offsets: for example, page index 2 with 10 rows per page gives 20 and 10.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public List<BicycleProduct> GetBicycleGridDetails(string SortExpression, int startRowIndex, int maximumRows)
        {
            List<BicycleProduct> BicycleGridDetails = new List<BicycleProduct>();

            DataSet displaySet = new DataSet();
            string connection_string =
                WebConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString;
            using (SqlConnection connection = new SqlConnection(connection_string))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "GetAllProductsPaged";

                    command.Parameters.Add(new SqlParameter("@Start", SqlDbType.Int, 4));
                    command.Parameters["@Start"].Value = startRowIndex;

                    command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int, 4));
                    command.Parameters["@Count"].Value = maximumRows;

                    command.Parameters.Add(new SqlParameter("@SortExpression", SqlDbType.VarChar, 64));
                    // A null sort becomes an empty string, so the procedure still receives the
                    // parameter with a value.
                    command.Parameters["@SortExpression"].Value = SortExpression ?? string.Empty;

                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    connection.Open();
                    // The procedure sorts the whole catalog before it takes the requested page, so
                    // the sort below keeps that order within the page.
                    adapter.Fill(displaySet, "Bicycles");
                }
            }

            DataView sortedView = displaySet.Tables[0].DefaultView;
            // A null or empty expression leaves the rows in procedure order; otherwise it must
            // name columns of the result, or the DataView throws.
            sortedView.Sort = SortExpression;

            foreach (DataRowView drv in sortedView)
            {
                // Each direct cast needs a non-null value of exactly that type; a DBNull column
                // throws InvalidCastException and ends the whole list.
                BicycleProduct product = new BicycleProduct((string)drv["BrandName"],
                                                            (string)drv["Color"],
                                                            (string)drv["GridPageImageName"],
                                                            (string)drv["LinkTitle"],
                                                            (decimal)drv["ListPrice"],
                                                            (string)drv["ModelName"],
                                                            (decimal)drv["MSRP"],
                                                            (int)drv["PercentSaved"],
                                                            (int)drv["ProductID"],
                                                            (string)drv["ProductPageImageName"],
                                                            (string)drv["ProductGridLinkPage"],
                                                            (decimal)drv["Savings"],
                                                            (string)drv["Summary"],
                                                            (decimal)drv["Weight"]);

                BicycleGridDetails.Add(product);
            }
            return BicycleGridDetails;
        }

        /// <summary>
        /// Fills the caller's DataSet rather than returning one. ProductDetails reads Tables[0], so
        /// the set must start empty for that table to be this one.
        /// </summary>
        public static void GetProductDetailsFor(int ProductID, DataSet displaySet)
        {
            string connection_string =
                WebConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString;
            using (SqlConnection connection = new SqlConnection(connection_string))
            {
                SqlCommand command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "GetProductDetailsByProductID";

                command.Parameters.Add(new SqlParameter("@ProductID", SqlDbType.Int, 4));
                command.Parameters["@ProductID"].Value = ProductID;

                SqlDataAdapter adapter = new SqlDataAdapter(command);
                connection.Open();
                // Fill names the table ProductDetails and adds to that table if the set already
                // has it.
                adapter.Fill(displaySet, "ProductDetails");
            }
        }
        #endregion
    }
}
