/*
 * Runs a product comparison through the database. A comma-separated list of IDs is stored as rows
 * under a fresh parameter key, and a paged query then reads the products for that key.
 * CompareBicycleDetails drives the sequence by calling AddProductComparisonValues, which first
 * calls GetParameterKey and then inserts one row for each numeric entry. The static helpers count
 * the numeric entries in such a list and look up the details page name for a product. Every query
 * runs a stored procedure on the BicycleDatabase connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.ComponentModel;
using System.Web.Configuration;


namespace eCommereProductGrid.Domain
{
    public class CompareBicycleProductsDB
    {
        #region Public Methods

        /// <summary>
        /// Counts the numeric entries in a comma separated list, the ones that
        /// AddProductComparisonValues stores; duplicates are counted each time.
        /// </summary>
        public static int CountBicycles(string QueryValues)
        {
            string[] ProductIDs = QueryValues.Split(',');

            int productIDNumber;
            // Example: "5, 34,abc,5" counts 3, since int.TryParse accepts surrounding white space
            // and the repeated 5 counts twice.
            return ProductIDs.Count(ProductID => int.TryParse(ProductID, out productIDNumber));
        }

        /// <summary>
        /// Asks the procedure for a new key through an output parameter. The value is read after
        /// the connection closes, which works because it stays in the command's parameter
        /// collection.
        /// </summary>
        private int GetParameterKey()
        {
            string connection_string =
                ConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString;
            SqlCommand command;
            using (SqlConnection connection = new SqlConnection(connection_string))
            {
                command = connection.CreateCommand();
                command.CommandText = "ParameterGetKey";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(new SqlParameter("@ParameterKey", SqlDbType.Int, 4));
                command.Parameters["@ParameterKey"].Direction = ParameterDirection.Output;
                connection.Open();
                command.ExecuteNonQuery();
            }
            // The procedure must set the output; a DBNull value fails this cast.
            return (int)command.Parameters["@ParameterKey"].Value;

        }

        /// <summary>
        /// Returns the key even when no entry parses, so a list with no numbers leaves a key with
        /// no stored rows.
        /// </summary>
        private int AddProductComparisonValues(string QueryValues)
        {
            int ParameterKey = GetParameterKey();

            string connection_string =
                ConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString;
            using (SqlConnection connection = new SqlConnection(connection_string))
            {
                string[] ProductIDs = QueryValues.Split(',');

                foreach (string ProductID in ProductIDs)
                {
                    // A non-numeric entry is no product, so it is skipped.
                    int productIDNumber;
                    if (!int.TryParse(ProductID, out productIDNumber))
                        continue;

                    // A new command for each entry keeps the two parameters from piling up across
                    // iterations.
                    SqlCommand ParameterCommand = connection.CreateCommand();
                    ParameterCommand.CommandText = "AddProductComparisonParameter";
                    ParameterCommand.CommandType = CommandType.StoredProcedure;
                    // The connection opens and closes for each entry because Open on an already
                    // open connection throws; the Close at the end of the loop lets the next Open
                    // succeed.
                    connection.Open();

                    SqlParameter ParameterKeyValue =
                        ParameterCommand.Parameters.Add("@ParameterKey",
                                                       SqlDbType.Int, 4);
                    ParameterKeyValue.Value = ParameterKey;

                    SqlParameter ProductIDValue =
                        ParameterCommand.Parameters.Add(new SqlParameter("@ProductID",
                                                                         SqlDbType.Int, 4));
                    ProductIDValue.Value = productIDNumber;

                    ParameterCommand.ExecuteNonQuery();
                    connection.Close();
                }
            }
            return ParameterKey;

        }

        /// <summary>
        /// Returns null for a null list rather than an empty list. Otherwise each call stores the
        /// IDs under a new key before reading, so repeated selects add new stored rows each time.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public List<BicycleProduct> CompareBicycleDetails(string QueryValues, int startRowIndex, int maximumRows)
        {
            if (QueryValues == null)
                return null;

            DataSet displaySet = new DataSet();

            List<BicycleProduct> BicycleProductList = new List<BicycleProduct>();

            string connection_string =
                WebConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString;
            using (SqlConnection connection = new SqlConnection(connection_string))
            {
                // Runs on its own connections and finishes before the read below starts, so the
                // rows are written first.
                int ParameterKey = AddProductComparisonValues(QueryValues);

                SqlCommand command = connection.CreateCommand();
                command.CommandText = "GetProductComparisonData";
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add(new SqlParameter("@Start", SqlDbType.Int, 4));
                command.Parameters["@Start"].Value = startRowIndex;

                command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int, 4));
                command.Parameters["@Count"].Value = maximumRows;

                command.Parameters.Add(new SqlParameter("@ParameterKey", SqlDbType.Int, 4));
                command.Parameters["@ParameterKey"].Value = ParameterKey;

                // The connection is never opened here; SqlDataAdapter.Fill opens a closed
                // connection itself and closes it again when done.
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(displaySet, "Product");
            }

            DataView productView = displaySet.Tables[0].DefaultView;
            foreach (DataRowView drv in productView)
            {
                // The casts need non-null values of these exact types, as in BicycleProductDB.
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
                
                BicycleProductList.Add(product);
            }
            return BicycleProductList;
        }

        public static string GetProductPageName(int productID)
        {
           string productPageName = string.Empty;
           string connectionString =
                      WebConfigurationManager.ConnectionStrings["BicycleDatabase"].ConnectionString;
           using (SqlConnection connection = new SqlConnection(connectionString))
           {
               SqlCommand command = connection.CreateCommand();
               command.CommandText = "GetDetailsPageFromProductID";
               command.CommandType = CommandType.StoredProcedure;

               command.Parameters.Add(new SqlParameter("@ProductID", SqlDbType.Int, 4));
               command.Parameters["@ProductID"].Value = productID;

               command.Parameters.Add(new SqlParameter("@PageName", SqlDbType.VarChar, 64));
               command.Parameters["@PageName"].Direction = ParameterDirection.Output;

               connection.Open();
               command.ExecuteNonQuery();
               // The procedure must set @PageName; a DBNull value fails this cast.
               productPageName = (string)command.Parameters["@PageName"].Value;
            }

           return productPageName;
        }
        #endregion
    }
}
