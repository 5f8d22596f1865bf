using System;
using System.Linq;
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
    public partial class ProductGrid : System.Web.UI.UserControl
    {
        #region Fields

        /// <summary>
        /// The page shown, for the results label; DataBound takes it from the grid's own page index,
        /// which also holds it across page size changes and other postbacks.
        /// </summary>
        private int pagingIndex;

        private const string CHECKBOX_ATTRIBUTE = "ID";
        private const int PRODUCT_SUMMARY_TEXT_WIDTH = 75;

        public const string CHECKBOX_STATE_SCRIPT = "<script type='text/javascript'>getCheckedBoxes()</script>";
        public const string COMPARE_ITEMS_FUNCTION = "compareCheckedItems(this,'{0}')";
        public const string COMPARISON_RESULTS_TEXT = "Results {0} - {1} of {2}";
        #endregion

        #region Protectes -> Properites for Page Controls

        protected Label PageResultsLabel;

        protected Button btnCompare;

        protected Label ComparisonError;

        protected DropDownList GridPageNumberList;

        protected ObjectDataSource SourceBicycles;
        protected GridView gridBicycles;
        #endregion

        #region Private Methods

         protected void Page_Load(object sender, EventArgs e)
         {

            // Insert client script for row state logic at the end of the
            // <form> in the page's body. By checking IsStartupScriptRegistered
            // before calling RegisterStartupScript,
            // the code guarantees that the script is inserted only once. 

               ClientScriptManager cs = Page.ClientScript;
               if (cs.IsStartupScriptRegistered(GetType(), "CheckBoxState") == false)
               {
                    cs.RegisterStartupScript(GetType(), "CheckBoxState",
                       CHECKBOX_STATE_SCRIPT);
               }
         }

         protected void GridPageNumberList_SelectedIndexChanged(object sender, EventArgs e)
         {
             // The dropdown values must be integer page sizes. The page index moves to the page
             // that holds the first row shown, so it never points past the last page.
             int pageSize = Convert.ToInt32(this.GridPageNumberList.SelectedValue);
             gridBicycles.PageIndex = gridBicycles.PageIndex * gridBicycles.PageSize / pageSize;
             gridBicycles.PageSize = pageSize;
             gridBicycles.DataBind();
         }

         protected void ComparisonError_Load(object sender, EventArgs e)
         {
             // Keeps the field pointing at the label instance actually loaded from the markup.
             ComparisonError = sender as Label;
         }

         protected void GridBicycles_DataBound(object sender, EventArgs e)
         {
             // Make first column invisible. Can't bind it like the others because
             // it references data binding information not in the data.

             foreach (GridViewRow row in this.gridBicycles.Rows)
             {
                    // Hides the first column in each data row; header and footer rows are not
                    // touched.
                    row.Cells[0].Visible = false;
             }

             // Initialize the client-side JavaScript event handler that fires when
             // the Submit button is clicked. The event handler records the 
             // checkbox state for every row in the table, stores the data in a
             // hidden text box, and posts the page back to the server.
             
             this.btnCompare.Attributes.Add("onclick", "compareButtonClicked();return false;");
             
                // Example: page 2 (index 1), size 10, 25 items gives "Results 11 - 20 of 25"; on
                // page 3 the end is capped at 25.
                int totalResults = GridRecordCount();
                pagingIndex = gridBicycles.PageIndex;

                int endResults = (pagingIndex + 1) * gridBicycles.PageSize;

                if (endResults > totalResults)
                    endResults = totalResults;

                PageResultsLabel.Text = string.Format(COMPARISON_RESULTS_TEXT,
                                                     ((pagingIndex * gridBicycles.PageSize) + 1),
                                                      endResults,
                                                      totalResults);
                                                                     
         }

         protected void GridBicycles_PageIndexChanging(object sender, GridViewPageEventArgs e)
         {
             pagingIndex = e.NewPageIndex;
         }
                        
         protected void GridBicycles_RowDataBound(object sender, GridViewRowEventArgs e)
         {
             if (e.Row.RowType == DataControlRowType.DataRow)
             {
                 // format the expand and contract parts of the summary

                 TableCell cell = e.Row.Cells[2];

                 // The full summary gets the "less" link.
                 Label summaryExpanded = (Label)(cell.FindControl("summaryExpanded"));

                 HtmlGenericControl collapsedDiv = (HtmlGenericControl)(cell.FindControl("collapsedDiv"));

                 HtmlGenericControl expandedDiv = (HtmlGenericControl)(cell.FindControl("expandedDiv"));

                 string clickScript = "( <span class=\"caretback\">«</span>"
                                    + "<script language=\"javascript\" type=\"text/javascript\">"
                                    + "if(document.getElementById)"
                                    + "{"
                                    + "document.writeln('<a href=\"javascript:void(0)\" onclick=\"return toggleDisplay(' + \"'" + collapsedDiv.ClientID + "'\" + ')\"> less</a>');"
                                    + "}"
                                    + "</script>)";


                 summaryExpanded.Text += clickScript;

                 // The collapsed summary holds the shortened text with the "more" link.
                 Label summaryCollapsed = (Label)(cell.FindControl("summaryCollapsed"));
                 string expandedText = summaryCollapsed.Text;

                 // split off the first portion of the text string, 
                 // up to the first closest empty space after character 75

                 if (expandedText.Length > PRODUCT_SUMMARY_TEXT_WIDTH)
                 {
                 
                     // Looks for a space in up to 15 characters starting at index 74; a summary of
                     // 76 characters gives a window of 2.
                     string splitText = expandedText.Substring(74, Math.Min(15, expandedText.Length - 74));

                     int occurence = splitText.IndexOf(' ');

                     if (occurence != -1)
                     {
                         // The cut ends one character before the space found, e.g. a space at
                         // window offset 3 keeps the first 77 characters; with no space in the
                         // window the full text stays unshortened.
                         string shownText = expandedText.Substring(0, PRODUCT_SUMMARY_TEXT_WIDTH + occurence - 1);

                         string showmoreScript = "( <span class=\"caretback\">»</span>"
                                               + "<script language=\"javascript\" type=\"text/javascript\">"
                                               + "if(document.getElementById)"
                                               + "{"
                                               + "document.writeln('<a href=\"javascript:void(0)\" onclick=\"return toggleDisplay(' + \"'" + expandedDiv.ClientID + "'\" + ')\"> more</a>');"
                                               + "}"
                                               + "</script>)";

                         summaryCollapsed.Text = shownText + "..." + showmoreScript;
                    }
                 }

                 // register the gridview row

                 HtmlGenericControl toggleControl = (HtmlGenericControl)(cell.FindControl("genericControl"));

                 toggleControl.InnerHtml = "<script language=\"javascript\" type=\"text/javascript\">registerToggle('"
                                  + collapsedDiv.ClientID + "', '" + expandedDiv.ClientID
                                  + "');</script>";

                 // bind the datarow data to the use on the aspx page

                 HtmlInputCheckBox checkBox = (HtmlInputCheckBox)(cell.FindControl("checkBox"));
                 BicycleProduct bicycleProduct = e.Row.DataItem as BicycleProduct;

                 // The product ID is stored on the checkbox so client script can read which items
                 // are ticked.
                 checkBox.Attributes.Add(CHECKBOX_ATTRIBUTE, bicycleProduct.ProductID.ToString());
                 checkBox.Attributes.Add("onclick", string.Format(COMPARE_ITEMS_FUNCTION,
                                                                  bicycleProduct.ProductID));
             }
         }
                
         /// <summary>
         /// Count all the records within the Product Table
         /// </summary>
         private int GridRecordCount()
         {
            return BicycleProductDB.CountBicycles();
         }
      #endregion

   }
}
