using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using ObreLix.Drawing;
using ObreLix.Models.Drawing;
using ObreLix.Models.Settings;
using ObreLix.Services.Export;
using QualeZo.Models;
using UglyToad.PdfPig;
using Xunit;
using PdfDocumentProcessor = DevExpress.Pdf.PdfDocumentProcessor;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// Export of the reviewed statement (ExportSidebarViewModel's ExportService over PdfStatementExport, as
    /// ReviewPageViewModel builds it). Drawing the tickmarks and the summary pages uses System.Drawing fonts,
    /// which .NET 10 has on Windows only; the reviewed PDF with its comment annotations is written here.
    /// </summary>
    public class ExportTests
    {
        [Fact]
        public async Task Export_WritesTheReviewedStatementWithItsComments()
        {
            using var chain = new ReviewChain();
            var version = (await chain.CreateProjectAsync("Export", ReviewChain.BalanceSheet())).GetActiveVersion();
            var suggestion = version.MathematicalAccuracyReviewItemSuggestions.First(s => s.Amount == 6900m);
            var item = new ReviewItem(suggestion, version.CurrentYearDocument, version.CurrentYearDocument, null) { Status = ReviewStatus.Accepted, Comment = "Agreed to the ledger" };
            var export = new PdfStatementExport(new PdfDrawer(new PdfFileCoordinateConverter()), new DrawableItemsFactory(chain.Stamps, null),
                new SummaryDrawer(chain.Stamps, new DrawableFontService(), Options.Create(new SummaryDrawerSettings()), chain.Logger));
            string path = Path.Combine(chain.Root, "reviewed.pdf");

            export.ExportToPdf(version.CurrentYearDocument, new List<ReviewItem>(), new List<ReviewItem> { item }, path, false);

            using var pdf = PdfDocument.Open(path);
            Assert.Contains("Receivables", pdf.GetPage(1).Text);
            Assert.Contains("Agreed to the ledger", pdf.GetPage(1).ExperimentalAccess.GetAnnotations().Select(a => a.Content));
        }

        [Fact]
        public void TickmarkOnARotatedPage_IsPlacedByItsTurnRelativeToThePage()
        {
            using var processor = new PdfDocumentProcessor();
            processor.LoadDocument(new MemoryStream(ReviewChain.BalanceSheet()));
            var page = processor.Document.Pages[0];
            var converter = new PdfFileCoordinateConverter { Page = page };

            // A tickmark at 180 degrees on a page turned by 90 lies a quarter turn back from the page, as one
            // at 90 degrees does on an upright page.
            page.Rotate = 90;
            var onTurnedPage = converter.ConvertTickmarkCoordinatesWithRotation(100, 100, 110, 110, 1, 180);
            page.Rotate = 0;
            Assert.Equal(converter.ConvertTickmarkCoordinatesWithRotation(100, 100, 110, 110, 1, 90), onTurnedPage);
        }
    }
}
