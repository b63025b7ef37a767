using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.Input;
using CylaNix.UI.Alerts;
using CylaNix.UI.Alerts.Services;
using CylaNix.UI.DocumentRetention.ViewModels;
using CylaNix.UI.Infrastructure;
using CylaNix.UI.RevertMigration;
using CylaNix.UI.Settings;
using IxdeLia.Domain.Enums;
using IxdeLia.Wpf.CustomControls.Alerts;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Services.License;
using QualeZo.Services.Settings;
using Xunit;

namespace Program.Tests.CylaNix
{
    /// <summary>
    /// 017's view models and alert manager, with test doubles for what its host hands in.
    /// </summary>
    public class CylaNixTests
    {
        /// <summary>
        /// Runs UI-thread work synchronously, so the alert list is already updated when each
        /// manager call returns.
        /// </summary>
        private sealed class InlineDispatcher : IDispatcher
        {
            public void InvokeOnUiThread(System.Action action) => action();
        }

        private sealed class Storage : IDocumentStorage
        {
            public List<Document> Documents = new();

            public IEnumerable<Document> GetAllBaseDocuments() => Documents;
        }

        /// <summary>
        /// 006's company licence service with no licence file and nothing kept: the host's licence check,
        /// which finds no product.
        /// </summary>
        private sealed class NoLicence : LicenseService
        {
            public NoLicence() : base("1.0", null, null, null)
            {
            }

            protected override string GetLicensePath() => null;
        }

        /// <summary>
        /// One object serves as both the settings source and the window that the cancel command
        /// closes.
        /// </summary>
        private sealed class SettingsStore : ISettingsProvider, IWindow
        {
            public SettingsDto Saved;
            /// <summary>
            /// Retention values that get loaded here are not carried into the OK save without a
            /// licence: ApplyToFutureDocuments is saved false and RetentionType as NotSet.
            /// </summary>
            public SettingsDto Loaded = new() { AutoOCR = true, ApplyToFutureDocuments = true, RetentionType = RetentionType.Permanent };
            public bool Closed;

            public SettingsDto GetSettings() => Loaded;
            public void SaveSettings(SettingsDto settingsDto) => Saved = settingsDto;
            public void Close() => Closed = true;
        }

        private static Document Doc(string name, RetentionType? type = null, DateTime? date = null) =>
            new() { FileName = name, Retention = type == null ? null : new Retention(type.Value, date) };

        /// <summary>
        /// Messages are sorted so the assertions do not depend on display order.
        /// </summary>
        private static string[] Shown(AlertListViewModel list) => list.Alerts.Select(a => a.Message).OrderBy(m => m).ToArray();

        [Fact]
        public void Alerts_ShowThreeAtOnce_QueueTheRest_AndCloseByIdOrByTheirCloseButton()
        {
            var manager = new AlertManager();
            var list = new AlertListViewModel(manager, new InlineDispatcher());
            foreach (string id in new[] { "a", "b", "c", "d", "e" })
            {
                manager.ShowAlert(id, AlertType.Info, id);
            }

            // The first argument is the message and the third the id. At most three alerts show at
            // once, and d and e wait in arrival order.
            Assert.Equal(new[] { "a", "b", "c" }, Shown(list));

            manager.CloseAlert("b");
            // Closing a shown alert promotes the oldest queued one.
            Assert.Equal(new[] { "a", "c", "d" }, Shown(list));

            list.Alerts.Single(a => a.Message == "a").CloseCommand.Execute(null);
            Assert.Equal(new[] { "c", "d", "e" }, Shown(list));

            // Showing with an id that is already shown replaces that alert's message in place
            // rather than queuing a new alert.
            manager.ShowAlert("c again", AlertType.Warning, "c");
            Assert.Equal(new[] { "c again", "d", "e" }, Shown(list));
            // Closing an unknown id changes nothing.
            manager.CloseAlert("unknown");
            Assert.Equal(3, list.Alerts.Count);
        }

        [Fact]
        public void Alerts_ClosedWhileQueued_AreNeverShown()
        {
            var manager = new AlertManager();
            var list = new AlertListViewModel(manager, new InlineDispatcher());
            foreach (string id in new[] { "a", "b", "c", "d" })
            {
                manager.ShowAlert(id, AlertType.Info, id);
            }

            // Closing an alert that is still queued removes it from the queue. Closing a shown one
            // promotes the next, so only b and c remain.
            manager.CloseAlert("d");
            manager.CloseAlert("a");

            Assert.Equal(new[] { "b", "c" }, Shown(list));
        }

        [Fact]
        public void Alerts_TimedAlertClosesItself()
        {
            // The alert dismisses itself after 100 ms. The 5 second wait only bounds a hang.
            var manager = new AlertManager { DismissIntervalMs = 100 };
            var list = new AlertListViewModel(manager, new InlineDispatcher());
            using var closed = new ManualResetEventSlim();
            bool shown = false;
            // The handler first has to see the timed alert shown, so an update sent before it
            // appears does not count as its closing.
            list.AlertsUpdated += (s, alerts) =>
            {
                shown |= alerts.Any(a => a.Id == "timed");
                if (shown && alerts.All(a => a.Id != "timed"))
                {
                    closed.Set();
                }
            };

            manager.ShowAlert("kept", AlertType.Info, "kept");
            manager.ShowAlert("timed", AlertType.AlertWithTimer, "timed");

            Assert.True(closed.Wait(5000));
            Assert.Equal(new[] { "kept" }, Shown(list));
        }

        [Fact]
        public void EditRetention_ShowsMixedForDifferingDocuments_AndConfirmSetsOneRetentionOnAll()
        {
            var date = new DateTime(2030, 1, 31);
            // Temporary with a date, Permanent and unset differ, so the dialog opens on Mixed with
            // no date.
            var documents = new List<Document> { Doc("a.pdf", RetentionType.Temporary, date), Doc("b.pdf", RetentionType.Permanent), Doc("c.pdf") };
            bool closed = false;
            var dialog = new EditRetentionDialogViewModel(documents) { CloseCommand = new RelayCommand(() => closed = true) };

            Assert.Equal(RetentionType.Mixed, dialog.SelectedRetentionType);
            Assert.Null(dialog.ArchiveDate);
            // Confirm stays disabled until a concrete type is chosen, and for Temporary until a
            // date is set too.
            Assert.False(dialog.IsConfirmButtonEnabled);
            dialog.SelectedRetentionType = RetentionType.Temporary;
            Assert.True(dialog.IsDateSelectionActive);
            Assert.False(dialog.IsConfirmButtonEnabled);
            dialog.ArchiveDate = date;
            Assert.True(dialog.IsConfirmButtonEnabled);

            dialog.ConfirmCommand.Execute(null);

            Assert.True(dialog.Confirmed && closed);
            Assert.All(documents, d => Assert.Equal((RetentionType.Temporary, date), (d.Retention.Type, d.Retention.Date)));
        }

        [Fact]
        public void EditRetention_SameTypeWithDifferentDates_KeepsTheTypeAndAsksForADate()
        {
            var dialog = new EditRetentionDialogViewModel(new List<Document>
            {
                Doc("a.pdf", RetentionType.Temporary, new DateTime(2030, 1, 1)), Doc("b.pdf", RetentionType.Temporary, new DateTime(2031, 1, 1))
            });

            // One shared type with differing dates keeps the type, clears the date and shows the
            // "Mixed dates" placeholder.
            Assert.Equal((RetentionType.Temporary, (DateTime?)null, "Mixed dates"), (dialog.SelectedRetentionType, dialog.ArchiveDate, dialog.DatePickerPlaceholder));
        }

        [Fact]
        public void SpecifyRetention_AtImport_OffersTemporaryOrPermanent_NeedsADateForTemporary_AndConfirms()
        {
            bool closed = false;
            // 4 is the document count that the sub-header reports.
            var dialog = new SpecifyRetentionDialogViewModel(4) { CloseCommand = new RelayCommand(() => closed = true) };

            Assert.Contains("4 documents", dialog.SubHeaderText);
            Assert.Equal(new[] { RetentionType.Temporary, RetentionType.Permanent }, dialog.RetentionTypes.Select(t => t.Key));
            Assert.Equal(RetentionType.Temporary, dialog.SelectedRetentionType);
            Assert.False(dialog.IsConfirmButtonEnabled);
            dialog.ArchiveDate = DateTime.Today.AddDays(30);
            dialog.ApplyToFutureDocuments = true;
            Assert.True(dialog.IsConfirmButtonEnabled);
            dialog.SelectedRetentionType = RetentionType.Permanent;
            // Permanent needs no date, so clearing the date keeps confirm enabled.
            dialog.ArchiveDate = null;
            Assert.True(dialog.IsConfirmButtonEnabled);

            dialog.ConfirmCommand.Execute(null);

            Assert.True(dialog.Confirmed && closed);
            Assert.Equal(RetentionType.Permanent, dialog.SelectedRetentionType);
        }

        [Fact]
        public void ManageTemporaryDocuments_ListsOnlyTemporaryDocumentsPastTheirDate()
        {
            var storage = new Storage();
            // Only Temporary documents dated today or earlier are due. Later, Permanent, undated
            // and unset documents are never listed.
            var past = DateTime.Today.AddDays(-2);
            storage.Documents.AddRange(new[]
            {
                Doc("old.pdf", RetentionType.Temporary, past), Doc("today.pdf", RetentionType.Temporary, DateTime.Today),
                Doc("later.pdf", RetentionType.Temporary, DateTime.Today.AddDays(2)), Doc("kept.pdf", RetentionType.Permanent, past),
                Doc("undated.pdf", RetentionType.Temporary), Doc("unset.pdf")
            });

            var dialog = new ManageTemporaryDocumentsDialogViewModel(storage, null);

            Assert.True(dialog.ShouldShow());
            var items = dialog.CheckBoxListViewModel.GetAllItems().ToList();
            Assert.Equal(new[] { "old.pdf", "today.pdf" }, items.Select(i => i.Name));
            Assert.Equal($"old.pdf ({past.ToShortDateString()})", items[0].Label);
            Assert.All(items, i => Assert.False(i.IsChecked));
            // With no due documents the dialog does not show at all.
            Assert.False(new ManageTemporaryDocumentsDialogViewModel(new Storage(), null).ShouldShow());
        }

        [Fact]
        public void SettingsMenu_WithoutALicence_ShowsOnlyTheGeneralSettings_AndSavesThemOnOk()
        {
            var store = new SettingsStore();
            // The retention toggle is on, yet without a licence every licensed feature stays
            // hidden and retention is null.
            var menu = new SettingsMenuViewModel(store, new LicenseValidationService(new NoLicence()), new CodeToggles { DocumentRetention = true });

            Assert.False(menu.HasDocumentManagement || menu.HasTableSnip || menu.HasDocumentDeletion || menu.HasAnyWorkbookFeature);
            Assert.Null(menu.DocumentRetention);
            Assert.True(menu.AutoOcr);

            // Cancel receives the window, closes it and saves nothing.
            menu.OnCancelButtonClick.Execute(store);
            Assert.True(store.Closed);
            Assert.Null(store.Saved);
            menu.OnOkButtonClick.Execute(null);
            Assert.Equal((true, false, RetentionType.NotSet, (DateTime?)null), (store.Saved.AutoOCR, store.Saved.ApplyToFutureDocuments, store.Saved.RetentionType, store.Saved.ArchiveDate));
        }

        [Theory]
        [InlineData(RevertMigrationType.RestoreLegacyXml, true, false)]
        [InlineData(RevertMigrationType.RestoreFailedMigration, false, true)]
        [InlineData(RevertMigrationType.None, false, false)]
        public void RevertPrompt_PreselectsTheRecommendedChoice_AndAcceptsOnlyOnRevert(RevertMigrationType recommended, bool legacy, bool failed)
        {
            bool closed = false;
            // The recommended choice is preselected and labelled. None preselects and labels
            // neither.
            var prompt = new RevertMigrationWindowViewModel(recommended) { CloseCommand = new RelayCommand(() => closed = true) };

            Assert.Equal((legacy, failed), (prompt.RestoreLegacyXml, prompt.RestoreFailedMigration));
            Assert.Equal(legacy, prompt.RestoreLegacyXmlButtonText.EndsWith("(Recommended)"));
            Assert.Equal(failed, prompt.RestoreFailedMigrationButtonText.EndsWith("(Recommended)"));
            Assert.False(prompt.Accepted);

            prompt.RevertCommand.Execute(null);

            Assert.True(prompt.Accepted && closed);
        }
    }
}
