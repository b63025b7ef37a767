using System;
using System.Threading.Tasks;
using ObreLix.Models;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages.IC;
using ObreLix.Services;
using QualeZo.Models;
using Xunit;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// Review pages over a project made from a balance sheet: a page of the stored statement turned; the
    /// numbering of internal consistency items.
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

        [Fact]
        public void InternalConsistencyItem_AddedToALoadedVersion_IsNumberedAfterTheHighestNumberInUse()
        {
            var stamps = new TickmarkStampService(new ResourceService(), new ReviewChain.NoLog());
            var version = new PRIBEVIOVersion(DateTime.Now, DateTime.Now);
            foreach (int index in new[] { 5, 3 })
            {
                version.InternalConsistencyReviewItems.Add(new ReviewItem(ReviewType.InternalConsistency, index, null, ReviewStatus.Accepted, null, null) { Index = index });
            }

            // ReviewPageViewModel's IC page service, initialised with the loaded version, then an item accepted. The
            // version holds no statement, so nothing is drawn and the factory needs no style (DefaultStyleProvider loads WPF).
            var service = new IcStatementPageService(new IcStatementPageFactory(new DrawableItemsFactory(stamps, null)), stamps);
            service.Initialize(version);
            var added = new ReviewItem(ReviewType.InternalConsistency, 7m, null, ReviewStatus.Accepted, null, null);
            service.UpdateReviewItem(added);

            Assert.Equal(6, added.Index);
        }
    }
}
