/*
 * Plain data holder for one bicycle product row, with a settable property for each column and a
 * constructor that fills them all at once. The data classes build it from DataRowView columns with
 * the same names.
 */
using System.Data.SqlClient;
using System.Web.Configuration;

namespace eCommereProductGrid.Domain
{
    public class BicycleProduct
    {
        #region Public Properties

        public string BrandName { get; set; }

        public string Color { get; set; }

        public string GridPageImageName { get; set; }

        public decimal ListPrice { get; set; }

        public string LinkTitle { get; set; }

        public string ModelName { get; set; }

        /// <summary>
        /// A whole percent held as an int, alongside the decimal Savings amount.
        /// </summary>
        public int PercentSaved { get; set; }

        public int ProductID { get; set; }

        public string ProductPageImageName { get; set; }

        public string ProductGridLinkPage { get; set; }

        public decimal MSRP { get; set; }

        public string Summary { get; set; }

        public decimal Savings { get; set; }
        
        public decimal Weight { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every property at its default: null strings and zero numbers.
        /// </summary>
        public BicycleProduct()
        {
        }

        /// <summary>
        /// The arguments run in a different order from the properties (linkTitle before listPrice,
        /// msrp right after modelName). Callers pass them by position, so reordering parameters of
        /// the same type would silently swap values.
        /// </summary>
        public BicycleProduct(string brandName,
                                string color,
                                string gridPageImageName,
                                string linkTitle,
                                decimal listPrice,
                                string modelName,
                                decimal msrp,
                                int percentSaved,
                                int productId,
                                string productPageImageName,
                                string productGridLinkPage,
                                decimal savings,
                                string summary,
                                decimal weight)
        {
            BrandName = brandName;
            Color = color;
            GridPageImageName = gridPageImageName;
            LinkTitle = linkTitle;
            ListPrice = listPrice;
            ModelName = modelName;
            MSRP = msrp;
            PercentSaved = percentSaved;
            ProductID = productId;
            ProductPageImageName = productPageImageName;
            ProductGridLinkPage = productGridLinkPage;
            Savings = savings;
            Summary = summary;
            Weight = weight;
        }
        #endregion
    }
}
