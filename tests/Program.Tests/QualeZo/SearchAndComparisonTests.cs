using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using IxdeLia.Index.Processor.Models;
using Microsoft.Extensions.Options;
using QualeZo.Controllers;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Services;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    public class SearchAndComparisonTests
    {
        /// <summary>
        /// This builds a one-page PDF from (x, y, text) lines, writes it to a temp file and indexes
        /// it. The controller is returned because the search and the comparison read the indexed
        /// words from it.
        /// </summary>
        private static (IndexController Controller, Document Document) Indexed(string fileName, params (double, double, string)[] lines)
        {
            var document = new Document { FilePath = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(lines), fileName), FileName = fileName };
            // en-GB reads "1,000.00" with a comma group separator and a dot decimal point.
            var controller = new IndexController(CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("en-GB"));
            controller.IndexDocument(document, CancellationToken.None);
            return (controller, document);
        }

        [Fact]
        public void SearchForAllMatches_FindsTheWordOnItsPage()
        {
            var (controller, document) = Indexed("search.pdf", (100, 100, "Cash at bank 500.00"), (100, 140, "Trade receivables 250.00"));
            var search = new SearchController(null, "receivables", controller, "workbook", true, new List<Document> { document });

            List<SearchSnip> results = search.SearchForAllMatches(document, CancellationToken.None);

            // Assert.Single also proves that the first line of the page gives no hit.
            SearchSnip hit = Assert.Single(results);
            Assert.Equal("search.pdf", hit.FileName);
            Assert.Equal(1, hit.PageNumber);
            // SearchForAllMatches runs to completion before returning, so the flag is already set
            // here.
            Assert.True(search.ActiveSearchIsFinished);
        }

        [Fact]
        public void SearchForAllMatches_UnknownWord_FindsNothing()
        {
            var (controller, document) = Indexed("nothing.pdf", (100, 100, "Cash at bank 500.00"));
            var search = new SearchController(null, "goodwill", controller, "workbook", true, new List<Document> { document });

            Assert.Empty(search.SearchForAllMatches(document, CancellationToken.None));
        }

        [Fact]
        public void CompareDocuments_ReportsTheChangedWordsBetweenTwoVersions()
        {
            var (oldController, oldDocument) = Indexed("v1.pdf", (100, 100, "Revenue 1,000.00"), (100, 130, "Costs 400.00"), (100, 160, "Profit 600.00"));
            var (newController, newDocument) = Indexed("v2.pdf", (100, 100, "Revenue 1,000.00"), (100, 130, "Costs 450.00"), (100, 160, "Profit 550.00"));
            var readingOrder = new ReadingOrderService(Options.Create(new VersionCompareSettings { AllowedLineOffset = 3 }));

            // GetStrings returns groups of words; SelectMany flattens them into one word sequence
            // per document.
            VersionComparisonResults results = ComparisonService.CompareDocuments(oldDocument, newDocument,
                oldController.GetStrings(oldDocument).SelectMany(kvp => kvp.Value),
                newController.GetStrings(newDocument).SelectMany(kvp => kvp.Value),
                readingOrder);

            // Changed texts are joined and searched as substrings, so the test holds whether a
            // change is reported per word or per run of words.
            string added = string.Join(" ", results.Changes.Where(c => c.Type == ChangeType.ADDED).Select(c => c.Text));
            string removed = string.Join(" ", results.Changes.Where(c => c.Type == ChangeType.REMOVED).Select(c => c.Text));
            Assert.Contains("450", added);
            Assert.Contains("550", added);
            Assert.Contains("400", removed);
            // The first line is the same in both versions and must appear in neither list.
            Assert.DoesNotContain("Revenue", added + removed);
        }

        [Fact]
        public void SearchClosestTupleInLcs_FindsTheMatchedWordNearestThePoint()
        {
            (double, double, string)[] lines = { (100, 100, "Revenue 1,000.00"), (100, 130, "Costs 400.00"), (100, 160, "Profit 600.00"), (100, 190, "Tax 150.00"), (100, 220, "Net 450.00") };
            var (oldController, oldDocument) = Indexed("closest-v1.pdf", lines);
            // Both versions have identical lines, so every word is a member of the longest common
            // subsequence.
            var (newController, newDocument) = Indexed("closest-v2.pdf", lines);
            VersionComparisonResults results = ComparisonService.CompareDocuments(oldDocument, newDocument,
                oldController.GetStrings(oldDocument).SelectMany(kvp => kvp.Value),
                newController.GetStrings(newDocument).SelectMany(kvp => kvp.Value),
                new ReadingOrderService(Options.Create(new VersionCompareSettings { AllowedLineOffset = 3 })));
            List<LcsTuple> lcs = results.LongestCommonSubsequence;

            // The search starts from a tuple in the middle of the page and must reach both ends.
            foreach (string text in new[] { "Revenue", "Net" })
            {
                // Single relies on "Revenue" and "Net" each appearing once on the page.
                LcsTuple expected = lcs.Single(t => t.NewIndexedLocation.Text == text);
                IndexedLocation word = expected.NewIndexedLocation;
                // Aiming at the centre of the word's box makes that word's tuple the unambiguous
                // nearest one.
                var point = new PointF(word.Left + word.Width / 2, word.Top + word.Height / 2);

                // Assert.Same compares references, so the exact tuple taken from the subsequence
                // must be returned.
                Assert.Same(expected, ComparisonService.SearchClosestTupleInLcs(results, point, 1, false).Item1);
            }
        }
    }
}
