using System.Linq;
using System.Threading.Tasks;
using ObreLix.Models;
using QualeZo.Models;
using Xunit;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// Review pages over a project made from a balance sheet: a suggestion accepted as
    /// StatementPageService.ApplySuggestion does (its page drawing needs WPF's styles), the version saved
    /// as ProjectService saves it and read back when the project is opened.
    /// </summary>
    public class ReviewAndSaveTests
    {
        [Fact]
        public async Task AcceptedSuggestion_IsSavedAndReopened()
        {
            using var chain = new ReviewChain();
            var versions = await chain.CreateProjectAsync("Balance", ReviewChain.BalanceSheet());
            var version = versions.GetActiveVersion();
            var suggestion = version.MathematicalAccuracyReviewItemSuggestions.First(s => s.Amount == 6900m);

            version.AddReviewItem(new ReviewItem(suggestion, version.CurrentYearDocument, version.CurrentYearDocument, null) { Status = ReviewStatus.Accepted });

            Assert.True(versions.ActiveVersionNeedsSaving);
            var reopened = (await chain.SaveAndReopenAsync(versions)).GetActiveVersion();
            var item = Assert.Single(reopened.MathematicalAccuracyReviewItems);
            Assert.Equal((6900m, ReviewStatus.Accepted, suggestion.PageNumber), (item.Amount, item.Status, item.PageNumber));
        }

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
