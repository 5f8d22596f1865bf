/*
 * Shows one product's title and image. It reads the product ID from the ProductID query value,
 * loads the detail rows into a DataSet, and copies the first row into the label and the image.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using eCommereProductGrid.Domain;

namespace eCommerceProductGrid.UserControls
{
    public partial class ProductDetails : System.Web.UI.UserControl
    {
        #region Fields

        private DataSet displaySet = new DataSet();
        #endregion

        #region Protected Properties for Formating

        protected Label Title;

        protected Image Image;

        #endregion

        #region Private Methods

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                //If the QueryString exists, it will create the dataset an parse the product details
                int ProductID = Convert.ToInt32(Server.HtmlEncode(Request.QueryString["ProductID"]));
                // An ID of 0 is treated as no product, so nothing is loaded.
                if (ProductID == 0)
                    return;

                BicycleProductDB.GetProductDetailsFor(ProductID, displaySet);
                UpdateView();
            }
            catch (Exception exc)
            {
                // A non-numeric ID, a database error or an empty result in UpdateView all end
                // here, and only the message is written to the response.
                Response.Write(exc.Message);
            }
        }

        private void UpdateView()
        {
            DataRowCollection rows = displaySet.Tables[0].Rows;

            this.Title.Text = rows[0]["LinkTitle"].ToString();
            this.Image.ImageUrl = "~/GridImages/" + rows[0]["ProductPageImageName"];
        }

        #endregion
    }
}
