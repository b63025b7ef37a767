using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.ViewModels.Controls;
using QualeZo.Models;
using Xunit;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// Tickmarks accepted in a project's first version and carried to the next version made from the
    /// same statement, as VersionService.AddVersion transfers them.
    /// </summary>
    public class TickmarkTransferTests
    {
        /// <summary>
        /// A balance sheet (2025 and 2024, note references 3 to 7) and one note a page; note 5's total
        /// does not add up and note 7's total differs from the balance sheet.
        /// </summary>
        private static byte[] Statement()
        {
            (double, double, string)[] Note(int number, string title, params (string Line, string Cy, string Py)[] lines)
            {
                // Each note has its title at y 60, its year headings at 100 and its lines from 130
                // every 20 points, so the third line sits at 170.
                var note = new List<(double, double, string)> { (60, 60, number + " " + title), (330, 100, "2025"), (450, 100, "2024") };
                for (int i = 0; i < lines.Length; i++)
                {
                    // Label, current year and prior year go in the balance sheet's columns at 60,
                    // 330 and 450.
                    note.AddRange(new (double, double, string)[] { (60, 130 + 20 * i, lines[i].Line), (330, 130 + 20 * i, lines[i].Cy), (450, 130 + 20 * i, lines[i].Py) });
                }

                return note.ToArray();
            }

            // The balance sheet adds up: 12,400 + 3,200 + 4,500 + 2,300 + 1,600 = 24,000, and
            // 23,400 for 2024. Note 5 gives 2,000 + 2,400 = 4,400 against its 4,500; note 7's
            // total of 1,650 differs from the balance sheet's 1,600.
            return QualeZoTests.QualeZoTestData.Pdf(
                new (double, double, string)[]
                {
                    (60, 60, "Balance sheet as at 31 December 2025"),
                    (250, 100, "Note"), (330, 100, "2025"), (450, 100, "2024"),
                    (60, 130, "Property, plant and equipment"), (250, 130, "3"), (330, 130, "12,400"), (450, 130, "11,900"),
                    (60, 150, "Intangible assets"), (250, 150, "4"), (330, 150, "3,200"), (450, 150, "3,500"),
                    (60, 170, "Inventories"), (250, 170, "5"), (330, 170, "4,500"), (450, 170, "4,000"),
                    (60, 190, "Trade receivables"), (250, 190, "6"), (330, 190, "2,300"), (450, 190, "2,100"),
                    (60, 210, "Cash and cash equivalents"), (250, 210, "7"), (330, 210, "1,600"), (450, 210, "1,900"),
                    (60, 230, "Total assets"), (330, 230, "24,000"), (450, 230, "23,400"),
                },
                Note(3, "Property, plant and equipment", ("Land", "5,000", "5,000"), ("Buildings", "7,400", "6,900"), ("Total", "12,400", "11,900")),
                Note(4, "Intangible assets", ("Software", "1,200", "1,500"), ("Licences", "2,000", "2,000"), ("Total", "3,200", "3,500")),
                Note(5, "Inventories", ("Raw materials", "2,000", "1,800"), ("Finished goods", "2,400", "2,200"), ("Total", "4,500", "4,000")),
                Note(6, "Trade receivables", ("Customers", "2,500", "2,300"), ("Allowance", "-200", "-200"), ("Total", "2,300", "2,100")),
                Note(7, "Cash and cash equivalents", ("Bank", "1,500", "1,700"), ("Deposits", "150", "200"), ("Total", "1,650", "1,900")));
        }

        /// <summary>
        /// VersionBuilderService.CreateVersion: the statement imported (its stored copy when the project
        /// already holds it) and indexed when it has no index yet, then the version made inactive and saved.
        /// </summary>
        private static async Task<PRIBEVIOVersion> CreateVersionAsync(ReviewChain chain, IVersionService versions)
        {
            // The same bytes are written on every call, so each version is made from the same
            // statement.
            string path = QualeZoTests.QualeZoTestData.WriteTemp(Statement(), "Statement.pdf");
            var document = await chain.Processing.GetOrCreateDocument(new VersionDocument { Path = path, Name = "Statement.pdf" }, false, CancellationToken.None);
            // The stored copy may already carry an index; one is built only when it is missing.
            if (!document.IsIndexed)
            {
                await chain.Processing.ProcessDocuments(new[] { document }, false, CancellationToken.None);
            }

            // Waiting 1100 ms crosses a full second, so the new version gets a name of its own.
            if (versions.GetVersionCount() > 0)
            {
                // Versions are stored under the second they were made.
                await Task.Delay(1100);
            }

            var version = await versions.TryCreateVersionAsync(document, CancellationToken.None, false, null);
            // AddVersion saves in the background (async void); the next version saves this one again.
            await chain.Start.VersionsSavedAsync(chain.ProjectId, versions.GetVersionCount());
            return version;
        }

        [Fact]
        public async Task NextVersion_OfTheSameStatementWithAPriorYearStatement_GetsPriorYearSuggestions()
        {
            using var chain = new ReviewChain();
            var versions = await chain.InitProjectAsync("Statement");
            var first = await CreateVersionAsync(chain, versions);
            versions.SwitchVersion(first);
            var priorYear = await chain.AddDocumentAsync(QualeZoTests.QualeZoTestData.Pdf(new (double, double, string)[]
            {
                (60, 60, "Balance sheet as at 31 December 2024"),
                (330, 100, "2024"), (450, 100, "2023"),
                (60, 130, "Property, plant and equipment"), (330, 130, "11,900"), (450, 130, "11,000"),
                (60, 150, "Intangible assets"), (330, 150, "3,500"), (450, 150, "3,600"),
                (60, 170, "Total assets"), (330, 170, "15,400"), (450, 170, "14,600"),
            }), "Prior year.pdf");
            // The same one-second rule as in CreateVersionAsync.
            await Task.Delay(1100);

            // NewVersionWindowViewModel with the same current year statement and a prior year one added.
            var second = await versions.TryCreateVersionAsync(first.CurrentYearDocument, CancellationToken.None, false, priorYear);

            await chain.Start.VersionsSavedAsync(chain.ProjectId, 2);
            // 11,900 is property, plant and equipment in the prior year statement and in the 2024
            // column of the current one.
            Assert.Contains(second.PriorYearConsistencyReviewItemSuggestions, s => s.Amount == 11900m);
        }

        [Fact]
        public async Task AcceptedInternalConsistencyTickmark_IsTransferredToTheNextVersion()
        {
            using var chain = new ReviewChain();
            var versions = await chain.InitProjectAsync("Statement");
            var first = await CreateVersionAsync(chain, versions);
            // 12,400 appears on the balance sheet and as note 3's total.
            var suggestion = first.InternalConsistencyReviewItemSuggestions.Single(s => s.Amount == 12400m);
            // StatementPageService.ApplySuggestion(suggestion, status), below its page drawing.
            first.AddReviewItem(new ReviewItem(suggestion, first.CurrentYearDocument, first.CurrentYearDocument, null) { Status = ReviewStatus.Accepted });

            var second = await CreateVersionAsync(chain, versions);

            // Nothing was left behind when the next version was made.
            Assert.Empty(first.NonTransferredTickmarks);
            var item = Assert.Single(second.InternalConsistencyReviewItems);
            var reference = Assert.Single(item.ContextItems);
            // The item sits on page 1 and its reference on page 2, note 3's page; the index value
            // has no thousands separator.
            Assert.Equal((12400m, ReviewStatus.Accepted, 1, 2, "12400"), (item.Amount, item.Status, item.PageNumber, reference.PageNumber, reference.IndexValue));
        }

        [Fact]
        public async Task MathematicalAccuracySuggestion_AcceptedInItsFlyout_KeepsItsMarkAfterTheTransfer()
        {
            using var chain = new ReviewChain();
            var versions = await chain.InitProjectAsync("Statement");
            var first = await CreateVersionAsync(chain, versions);
            // 24,000 is total assets, the sum of the five balance sheet lines.
            var suggestion = first.MathematicalAccuracyReviewItemSuggestions.Single(s => s.Amount == 24000m);

            // MathematicalAccuracyPageViewModel.CreateContextFlyout, the accepted stamp clicked, then
            // ApplySuggestionFromFlyout and MaStatementPageService.ApplySuggestion below their page drawing.
            var flyout = new MaFlyoutViewModel(suggestion, chain.Stamps, new FlyoutLocation(1, new PointF(330, 230)), chain.Logger, false, null);
            flyout.ChangeItemStatus.Execute(flyout.AcceptedStamp);
            // Both the property and TrySetOrientation take the flyout's orientation before the
            // item is built from the suggestion.
            suggestion.Orientation = flyout.Orientation;
            suggestion.TrySetOrientation(flyout.Orientation);
            // The status is the one that the click on the accepted stamp selected.
            var item = new ReviewItem(suggestion, first.CurrentYearDocument, first.CurrentYearDocument, null, suggestion.Orientation) { Status = flyout.SelectedTickmark.Status };
            first.AddReviewItem(item);

            string up = global::ObreLix.Properties.Resources.MA_OrientationUp;
            // The accepted stamp shows the up orientation, and the stored item maps back to the
            // same stamp text.
            Assert.Equal((up, up), (flyout.AcceptedStamp.Text, chain.Stamps.GetStampForTickmark(item).Text));
            var transferred = Assert.Single((await CreateVersionAsync(chain, versions)).MathematicalAccuracyReviewItems);
            // The transfer keeps both the amount and the up orientation.
            Assert.Equal((24000m, up), (transferred.Amount, chain.Stamps.GetStampForTickmark(transferred).Text));
        }
    }
}
