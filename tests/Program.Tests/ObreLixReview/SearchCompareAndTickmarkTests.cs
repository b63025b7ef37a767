using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.Index.Processor.Search;
using Microsoft.Extensions.Configuration;
using ObreLix.Builders.PostProcessor;
using ObreLix.Services;
using ObreLix.Services.DocumentComparison;
using ObreLix.ViewModels.Dialog;
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Services;
using QualeZo.Utils;
using Program.Tests.QualeZoTests;
using Xunit;
using IDocument = IxdeLia.Index.Processor.Interfaces.IDocument;
using IndexCollection = IxdeLia.Index.Processor.Models.IndexCollection;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// Search in a document, version comparison (VersionComparisonViewModel's DocumentComparisonService)
    /// and custom tickmarks (NewCustomTickmarkDialogViewModel's TickmarkStampService over ResourceService),
    /// over statements indexed by the program's DocumentProcessingService.
    /// </summary>
    public class SearchCompareAndTickmarkTests
    {
        [Fact]
        public async Task Search_FindsTheTypedTextInTheIndexedStatement()
        {
            using var chain = new ReviewChain();
            var document = (await chain.CreateProjectAsync("Search", ReviewChain.BalanceSheet())).GetActiveVersion().CurrentYearDocument;

            // SearchingService hands this call to WPF's dispatcher; the call itself, with its arguments:
            var results = new SearchService().SearchForAllMatches("Receivables", document, new List<IDocument> { document },
                new Dictionary<IDocument, IndexCollection> { [document] = document.Indexes }, new NaturalStringComparer(), CultureInfo.CurrentCulture, CancellationToken.None);

            var found = Assert.Single(results);
            Assert.Equal((1, "Receivables"), (found.PageNumber, found.Text));
            // A query of spaces alone gives no results and false.
            Assert.Equal((null, false), await new SearchingService(document, chain.Logger).StartSearch("  "));
        }

        [Fact]
        public async Task VersionComparison_FindsTheChangedAmount()
        {
            using var chain = new ReviewChain();
            var previous = (await chain.CreateProjectAsync("Compare", ReviewChain.BalanceSheet(100))).GetActiveVersion().CurrentYearDocument;
            var current = await chain.AddDocumentAsync(ReviewChain.BalanceSheet(250), "Compare-2.pdf");
            // Comparison settings come from the "VersionCompareSettings" configuration section.
            var comparison = new DocumentComparisonService(new ReadingOrderService(Microsoft.Extensions.Options.Options.Create(chain.Configuration.GetSection("VersionCompareSettings").Get<VersionCompareSettings>())), chain.Logger);
            // The comparison reports through a callback; this turns its result into a task to
            // await.
            var done = new TaskCompletionSource<VersionComparisonResults>();

            comparison.CompareDocumentsAsync(current, previous, CancellationToken.None, done.SetResult);

            var changes = (await done.Task).Changes;
            // The total moves with the changed line: 6,900 - 100 + 250 = 7,050.
            Assert.Equal(new[] { "100", "6,900" }, changes.Where(c => c.Type == ChangeType.REMOVED).Select(c => c.Text));
            Assert.Equal(new[] { "250", "7,050" }, changes.Where(c => c.Type == ChangeType.ADDED).Select(c => c.Text));
        }

        [Fact]
        public async Task OverlappingAmounts_DropOnlyTheOverlappingLocation_NotTheSameAmountElsewhere()
        {
            using var chain = new ReviewChain();
            await chain.InitProjectAsync("Overlap");
            // "12 3456" is read both as 123456 and as the shorter 3456 over it; "123456" below stands alone.
            var document = (Document)await chain.AddDocumentAsync(QualeZoTestData.Pdf(new[]
            {
                (60.0, 130.0, "Shares"), (330.0, 130.0, "12 3456"),
                (60.0, 170.0, "Equity"), (330.0, 170.0, "123456"),
            }), "Overlap.pdf");

            // As IndexBuilder runs it when the OverlappingAmountPostProcessor feature is on.
            new OverlappingAmountPostProcessor(document).Process(document.Indexes);

            // Only the stand-alone 123456 at 170 remains under its amount; the reading over "12
            // 3456" at 130 is gone.
            var kept = Assert.Single(document.Indexes.AmountIndex.Index[123456m]);
            Assert.InRange(kept.Top, 165, 180);
            // The shorter 3456 stays in the index without partials.
            Assert.Contains(3456m, document.Indexes.AmountIndex.NoPartialsIndex.Keys);
        }

        [Fact]
        public void CustomTickmark_SavedAsCorrectInTheDialog_ComesBackAsCorrectAfterARestart_AndIsDeleted()
        {
            // A unique name keeps stamps left in storage by other runs from matching.
            var name = "Agreed " + Guid.NewGuid().ToString("N")[..8];
            var item = new ReviewItem(ReviewType.MathematicalAccuracy, 10m, null, ReviewStatus.None, null, null);
            var dialog = new NewCustomTickmarkDialogViewModel(new TickmarkStampService(new ResourceService(), new ReviewChain.NoLog()), item) { Name = name, Text = "AG" };

            // RadioButtonCorrect's command, then the two steps of OK before it closes the window (OK is a
            // RelayCommand<Window>, which loads WPF).
            dialog.StatusChanged.Execute(ReviewStatus.Accepted);
            Assert.True((bool)Step(dialog, "IsValid"), dialog.StatusErrorText);
            Step(dialog, "Save");

            // A new service over a new ResourceService stands for a restart, so the stamp must be
            // read back from storage.
            var restarted = new TickmarkStampService(new ResourceService(), new ReviewChain.NoLog());
            var read = Assert.Single(restarted.GetCustomStampsByType(ReviewType.MathematicalAccuracy), s => s.Name == name);
            // Colours are compared as ARGB values, since Color equality also compares names.
            Assert.Equal(("AG", ReviewStatus.Accepted, System.Drawing.Color.FromArgb(0, 0, 255).ToArgb()), (read.Text, read.Status, read.Color.ToArgb()));
            restarted.DeleteCustomStamp(read);
            // A third service confirms that the delete reached storage.
            Assert.DoesNotContain(new TickmarkStampService(new ResourceService(), new ReviewChain.NoLog()).GetCustomStampsByType(ReviewType.MathematicalAccuracy), s => s.Name == name);
        }

        /// <summary>
        /// Calls private methods by name; if one is renamed, GetMethod returns null and Invoke
        /// throws NullReferenceException.
        /// </summary>
        private static object Step(NewCustomTickmarkDialogViewModel dialog, string step) =>
            typeof(NewCustomTickmarkDialogViewModel).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, null);
    }
}
