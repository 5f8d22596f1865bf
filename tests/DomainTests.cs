using System.Data;
using System.Linq;
using eCommereProductGrid.Domain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The domain classes as the site's data sources call them, against the running SQL Server stand-in.</summary>
    public class DomainTests
    {
        [Fact]
        public void GridDetailsReturnTheAskedPageOrderedBySortExpression()
        {
            var page = new BicycleProductDB().GetBicycleGridDetails("ListPrice DESC", 2, 3);

            Assert.Equal(new[] { 3, 9, 8 }, page.Select(p => p.ProductID));
            Assert.Equal(12, BicycleProductDB.CountBicycles());
        }

        [Fact]
        public void ProductDetailsFillTheDataSetAndAnUnknownIdLeavesItEmpty()
        {
            var found = new DataSet();
            BicycleProductDB.GetProductDetailsFor(3, found);
            var missing = new DataSet();
            BicycleProductDB.GetProductDetailsFor(999, missing);

            Assert.Equal("Giant Defy Endurance Road Bike", found.Tables["ProductDetails"].Rows[0]["LinkTitle"]);
            Assert.Empty(missing.Tables["ProductDetails"].Rows);
        }

        [Fact]
        public void ComparisonReturnsJustTheAskedProductsAndNamesTheirPage()
        {
            var compared = new CompareBicycleProductsDB().CompareBicycleDetails("4,2", 0, 10);

            // IDs asked as "4,2" come back as 2 then 4, not in the order they were asked.
            Assert.Equal(new[] { 2, 4 }, compared.Select(p => p.ProductID));
            Assert.Null(new CompareBicycleProductsDB().CompareBicycleDetails(null, 0, 10));
            Assert.Equal("BicycleProduct.aspx", CompareBicycleProductsDB.GetProductPageName(2));
        }
    }
}
