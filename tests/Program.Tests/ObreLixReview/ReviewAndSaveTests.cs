using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// Review pages over a project made from a balance sheet: a page of the stored statement turned.
    /// Accepting a suggestion and saving is tested with versions in StartJobsTests.
    /// </summary>
    public class ReviewAndSaveTests
    {
        [Fact]
        public async Task RotatePage_TurnsTheStoredStatementPage()
        {
            using var chain = new ReviewChain();
            var document = (await chain.CreateProjectAsync("Rotate", ReviewChain.BalanceSheet())).GetActiveVersion().CurrentYearDocument;

            Assert.True(await chain.Processing.TryRotateDocumentPage(document, 1, 90));

            using var pdf = UglyToad.PdfPig.PdfDocument.Open(document.FilePath);
            Assert.Equal(90, pdf.GetPage(1).Rotation.Value);
        }
    }
}
