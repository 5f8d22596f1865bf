/*
 * Drives a product comparison view. On each load it gathers every integer value from the query
 * string into a list of product IDs, and the image button commands then act on that list. A
 * DISPLAY command looks up the product's page name and redirects there with the ID. A REMOVE
 * command drops one ID and redirects to the comparison page with the remaining IDs rebuilt as
 * repeated ID pairs. Page_Load runs before postback command events, so the list is filled by the
 * time a command handler reads it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using eCommereProductGrid.Domain;

namespace eCommerceProductGrid.UserControls
{
    public partial class ProductComparison : System.Web.UI.UserControl
    {
        #region Fields

        private const string DISPLAY_ITEM = "DISPLAY";
        private const string REMOVE_ITEM = "REMOVE";

        #endregion

        #region Queries values Collection if more than two are brought in

        /// <summary>
        /// Rebuilt from the query string on every request; it keeps duplicates and keeps their
        /// query order.
        /// </summary>
        List<int> queryArgs = new List<int>();
        #endregion

        #region Protected Properites for ObjectDataSource and ListView
        protected ObjectDataSource sourceBicycles;

        protected ListView ListView;

        #endregion

        #region Private Methods

        protected void Page_Load(object sender, EventArgs e)
        {
         NameValueCollection queryKeyValues = Request.QueryString;

         // Example: ?ID=5&ID=34&x=abc gives 5 and 34, because abc fails to parse.
         foreach (string queryKeys in queryKeyValues)
            {
               //get all of the items in the list 
               // query string will have form of:
                //www.mysite.com/default.aspx?ID=5&ID=34&ID=56
                 string[] values = queryKeyValues.GetValues(queryKeys);
                 if (values != null && values.Length > 0)
                 {
                     for(int i = 0; i < values.Length; i++)
                     {
                          // Every numeric query string value under any key is taken as an ID;
                          // other values are skipped.
                          int productID;
                          if (int.TryParse(Server.HtmlEncode(values[i]), out productID))
                              queryArgs.Add(productID);
                     }
                  }
               }
            }

        #endregion

        #region ImageButton Command Event Handler

        protected void ImageButton_Command(object sender, CommandEventArgs e)
        {
            if (e.CommandName == DISPLAY_ITEM)
            {
                  int ProductID = Convert.ToInt32(e.CommandArgument);
                  string pageName = CompareBicycleProductsDB.GetProductPageName(ProductID);

                  // The target page reads the ID back from the ProductID query value, as
                  // ProductDetails does.
                  Response.Redirect("~/"+pageName+"?ProductID="+ProductID, true);
            }
            else if (e.CommandName == REMOVE_ITEM)
            {
                // Removal needs more than two rows shown, so a comparison never drops below two
                // products; otherwise the command does nothing.
                if (ListView.Items.Count > 2)
                {
                    // List.Remove drops only the first matching ID, so a repeated ID keeps its
                    // other copies.
                    queryArgs.Remove(Convert.ToInt32(e.CommandArgument));
                    Response.Redirect("~/ComparePage.aspx?" + ParseQueryArgs());
                }
            }

        }

        private string ParseQueryArgs()
        {
            StringBuilder sb = new StringBuilder();

            foreach(int ProductID in queryArgs)
            {
                if (sb.Length != 0)
                 sb.Append("&");

               // Example: IDs 5 and 56 give ID=5&ID=56; an empty list gives an empty string.
               sb.AppendFormat("ID={0}", ProductID);
            }
          
            return (sb.ToString());

        }
      #endregion
   }
}
