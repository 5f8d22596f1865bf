/*
 * Drives the catalogue site as a browser would, with plain GET requests and with postbacks that
 * echo the page's hidden ASP.NET fields along with an event target, argument or control values.
 * Results are read from the HTML with regular expressions: product IDs from the compare
 * checkboxes, the results label, summary spans and comparison titles. Redirects are not followed,
 * so the comparison buttons' 302 answers and their Location headers can be checked directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The catalogue site over HTTP, as served by run.sh on 127.0.0.1:8080.</summary>
    public class SiteTests
    {
        const string Site = "http://127.0.0.1:8080/";
        const string Grid = "ProductGrid$gridBicycles";
        static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>
        /// Bytes are decoded as UTF-8 whatever the response declares, so characters such as » in
        /// the summaries compare as written in the tests.
        /// </summary>
        static string Text(HttpResponseMessage response) => Encoding.UTF8.GetString(response.Content.ReadAsByteArrayAsync().Result);

        static string Get(string path) => Text(Client.GetAsync(Site + path).Result);

        /// <summary>Posts the page's form back as the browser does for the given event target or button fields.</summary>
        static HttpResponseMessage PostBack(string path, string page, params string[] fields)
        {
            // Every hidden field whose name starts with two underscores, such as the view state,
            // is sent back HTML-decoded; fields passed in afterwards overwrite them by name.
            var form = Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
                            .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Fields alternate name and value, so an odd count throws on the last index.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            return Client.PostAsync(Site + path, new FormUrlEncodedContent(form)).Result;
        }

        static string Event(string page, string target, string argument, params string[] fields) =>
            Text(PostBack("Default.aspx", page, new[] { "__EVENTTARGET", target, "__EVENTARGUMENT", argument }.Concat(fields).ToArray()));

        static int[] ProductIds(string page) =>
            Regex.Matches(page, "ID=\"(\\d+)\" onclick").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        static string Results(string page) => Regex.Match(page, @"Results \d+ - \d+ of \d+").Value;

        [Fact]
        public void GridPagesAndPageSizeKeepTheResultsLabelOnTheRowsShown()
        {
            string first = Get("");
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, ProductIds(first));
            Assert.Equal("Results 1 - 5 of 12", Results(first));
            Assert.Contains("src=\"GridImages/", first);
            Assert.Contains("href=\"BicycleProduct.aspx?ProductID=1\"", first);

            string second = Event(first, Grid, "Page$2");
            Assert.Equal(new[] { 6, 7, 8, 9, 10 }, ProductIds(second));
            Assert.Equal("Results 6 - 10 of 12", Results(second));

            // Switching to 10 rows from page 2 only has to keep the label consistent with the rows
            // shown, whichever page that lands on.
            string resized = Event(second, "ProductGrid$GridPageNumberList", "", "ProductGrid$GridPageNumberList", "10");
            int[] shown = ProductIds(resized);
            Assert.NotEmpty(shown);
            Assert.Equal($"Results {shown.First()} - {shown.Last()} of 12", Results(resized));

            string last = Event(first, Grid, "Page$3");
            // With 20 rows per page all 12 products fit on one page, even when starting from page
            // 3.
            string all = Event(last, "ProductGrid$GridPageNumberList", "", "ProductGrid$GridPageNumberList", "20");
            Assert.Equal(Enumerable.Range(1, 12), ProductIds(all));
            Assert.Equal("Results 1 - 12 of 12", Results(all));
        }

        [Fact]
        public void SortingOrdersTheWholeCatalogueBeforeItIsPaged()
        {
            string sorted = Event(Get(""), Grid, "Sort$ListPrice");
            Assert.Equal(new[] { 5, 11, 7, 10, 4 }, ProductIds(sorted));

            // Page 2 continuing the sorted order with 1, 2, 8, 9, 3 shows that the sort covers all
            // twelve products, not only the five on screen.
            Assert.Equal(new[] { 1, 2, 8, 9, 3 }, ProductIds(Event(sorted, Grid, "Page$2")));
        }

        [Fact]
        public void LongSummariesAreCutBeforeASpaceWithAMoreLinkAndShortOnesStayWhole()
        {
            string page = Get("");
            string full = "A light aluminium hybrid with flat bars and wide gearing, made for daily commutes and weekend rides on paved paths.";
            // Captures the first summary's collapsed text up to the "...(" that precedes its more
            // link.
            string shown = Regex.Match(page, "summaryCollapsed_0\">([^(]*)\\.\\.\\.\\(").Groups[1].Value;

            Assert.InRange(shown.Length, 74, 89);
            // The cut text must be a prefix of the full summary followed by a space, so it ends on
            // a whole word.
            Assert.StartsWith(shown + " ", full);
            Assert.Matches("summaryCollapsed_0\">[^<]*<span class=\"caretback\">»</span><script.*expandedDiv_0.*> more</a>", page);
            Assert.Contains("summaryCollapsed_4\">A classic steel cruiser with swept back bars.</span>", page);
            Assert.Contains("registerToggle('ProductGrid_gridBicycles_ctl02_collapsedDiv_0', 'ProductGrid_gridBicycles_ctl02_expandedDiv_0')", page);
        }

        [Fact]
        public void CheckboxesCarryTheirProductAndTicksPostBackWithThePage()
        {
            string first = Get("");
            Assert.Contains("ID=\"3\" onclick=\"compareCheckedItems(this,&#39;3&#39;)\"", first);
            Assert.Contains("onclick=\"compareButtonClicked();return false;\"", first);
            Assert.Contains("getCheckedBoxes()", first);

            string second = Event(first, Grid, "Page$2", "ProductGrid$compareItems", "1,7");
            // The ticked IDs posted in compareItems survive the page change in that hidden field.
            Assert.Matches("id=\"compareItems\"[^>]*value=\"1,7\"", second);
        }

        [Fact]
        public void ProductPageShowsTheAskedProductOnly()
        {
            string product = Get("BicycleProduct.aspx?ProductID=3");
            Assert.Contains(">Giant Defy Endurance Road Bike</span>", product);
            Assert.Contains("src=\"GridImages/bike03.jpg\"", product);

            Assert.Contains("<span id=\"ProductDetails_Title\"></span>", Get("BicycleProduct.aspx"));
            // Without a ProductID the title is empty; an ID with no row gives a response beginning
            // with this text instead of a page.
            Assert.StartsWith("There is no row", Get("BicycleProduct.aspx?ProductID=99"));
        }

        static string[] Titles(string page) =>
            Regex.Matches(page, "<h3>([^<]*)</h3>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        /// <summary>Clicks the image button of the given command on the comparison item at that position.</summary>
        static HttpResponseMessage Click(string query, string page, int item, string button) =>
            PostBack("ComparePage.aspx?" + query, page, $"ProductComparison$ListView$ctl0{item}${button}.x", "5",
                     $"ProductComparison$ListView$ctl0{item}${button}.y", "5");

        [Fact]
        public void ComparisonListsTheChosenProductsAndItsButtonsViewOrRemoveThem()
        {
            string two = Get("ComparePage.aspx?ID=1&ID=3");
            Assert.Equal(new[] { "Trek FX 2 Hybrid Bike", "Giant Defy Endurance Road Bike" }, Titles(two));

            // Item 2 is the second listed product, ID 3, as the redirect to its product page
            // shows.
            HttpResponseMessage display = Click("ID=1&ID=3", two, 2, "DisplayButton");
            Assert.Equal(HttpStatusCode.Found, display.StatusCode);
            Assert.EndsWith("/BicycleProduct.aspx?ProductID=3", display.Headers.Location.OriginalString);

            string three = Get("ComparePage.aspx?ID=1&ID=3&ID=4");
            HttpResponseMessage removed = Click("ID=1&ID=3&ID=4", three, 2, "RemoveButton");
            Assert.Equal(HttpStatusCode.Found, removed.StatusCode);
            Assert.EndsWith("/ComparePage.aspx?ID=1&ID=4", removed.Headers.Location.OriginalString);

            // With only two products listed, Remove is refused: the page comes back with status
            // 200 and both titles.
            HttpResponseMessage kept = Click("ID=1&ID=3", two, 2, "RemoveButton");
            Assert.Equal(HttpStatusCode.OK, kept.StatusCode);
            Assert.Equal(2, Titles(Text(kept)).Length);
        }
    }
}
