/*
 * Runs SearchService.SearchForAllMatches over two documents built from the IndexProcessorTests
 * sample pages: report.pdf from PDF text and scan.pdf from OCR with a table. Each theory case
 * expects exactly one hit and checks its file, page 1, index type, exact-match flag and box.
 * Further tests cover text drawn more than once in one place and a query that matches nothing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Search;
using Xunit;
using static Program.Tests.IndexProcessing.IndexTestData;

namespace Program.Tests.IndexProcessing
{
    public class SearchServiceTests
    {
        private static readonly IDocument Report = new Doc("report.pdf"), Scan = new Doc("scan.pdf");

        private static List<SearchResult> Search(string query)
        {
            var indexes = new Dictionary<IDocument, IndexCollection>
            {
                [Report] = Index(Report, IndexProcessorTests.PdfPages),
                [Scan] = Processor().IndexDocument(Scan, IndexProcessorTests.OcrPages)
            };
            // report.pdf is the current document while scan.pdf comes first in the list. Dutch
            // culture applies to reading the queries.
            return new SearchService().SearchForAllMatches(query, Report, indexedDocuments: new List<IDocument> { Scan, Report },
                indexes, Comparer<string>.Default, CultureInfo.GetCultureInfo("nl-NL"), null);
        }

        [Theory]
        [InlineData("total", "report.pdf", IndexType.String, 98, 100, 30, 10)]
        [InlineData("rent", "scan.pdf", IndexType.String, 50, 130, 24, 10)]
        [InlineData("invoice total", "report.pdf", IndexType.String, 50, 100, 78, 10)]
        [InlineData("1,234.56", "report.pdf", IndexType.Decimal, 134, 100, 48, 10)]
        [InlineData("2015-01-25", "report.pdf", IndexType.Date, 86, 160, 60, 10)]
        [InlineData("NL91 ABNA 0417 1643 00", "report.pdf", IndexType.Iban, 80, 220, 108, 10)]
        [InlineData("report", "report.pdf", IndexType.FileName, 28, 28, 28, 28)]
        public void SearchForAllMatches_FindsEachKindOfValueOnItsPageAndPlace(string query, string file, IndexType type,
            float left, float top, float width, float height)
        {
            SearchResult result = Assert.Single(Search(query));

            Assert.Equal((file, 1, type, true), (result.Document.FileName, result.PageNumber, result.IndexType, result.ExactMatch));
            Assert.Equal(new RectangleF(left, top, width, height), result.LocationRectangle);
        }

        [Fact]
        public void SearchForAllMatches_TextDrawnTwiceInOnePlace_IsListedOnceWithTheOtherHits()
        {
            // PDFs often draw bold text twice, in one place or a hair apart; the repeats are skipped,
            // the hit further down is not.
            IDocument bold = new Doc("bold.pdf");
            var indexes = new Dictionary<IDocument, IndexCollection>
            {
                [bold] = Index(bold, Page(1, (50, 100, "Total"), (50, 100, "Total"), (50.00004f, 100, "Total"), (50, 300, "Total")))
            };

            List<SearchResult> results = new SearchService().SearchForAllMatches("total", bold, new List<IDocument> { bold }, indexes,
                Comparer<string>.Default, CultureInfo.InvariantCulture, null);

            // One result per place remains, in page order: top 100, then 300.
            Assert.Equal(new[] { 100f, 300f }, results.Select(r => r.LocationRectangle.Top));
        }

        [Fact]
        public void SearchForAllMatches_WithoutAnyMatch_ReturnsNothing()
        {
            // No match gives an empty list, not null.
            Assert.Empty(Search("nothingness"));
        }
    }
}
