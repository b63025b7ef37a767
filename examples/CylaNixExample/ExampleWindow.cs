using System;
using System.Windows;
using System.Windows.Controls;
using IxdeLia.Wpf.CustomControls.Alerts;
using QualeZo.Services.License;
using QualeZo.Services.Settings;
using CylaNix.UI.Alerts;
using CylaNix.UI.Alerts.Services;
using CylaNix.UI.DocumentRetention.ViewModels;
using CylaNix.UI.DocumentRetention.Views;
using CylaNix.UI.RevertMigration;
using CylaNix.UI.Settings;
using log4net;

namespace CylaNix.UI.Example
{
    /// <summary>
    /// Shows alerts through AlertManager in an AlertListView, and opens the settings menu, the
    /// retention dialogs and the revert prompt on the host's parts.
    /// </summary>
    public class ExampleWindow : Window
    {
        private readonly ExampleHost host = new ExampleHost();
        private readonly AlertManager alertManager = new AlertManager();
        private readonly StackPanel panel = new StackPanel { Margin = new Thickness(8) };

        public ExampleWindow()
        {
            Title = "CylaNix.UI example";
            Width = 480;
            // The width is fixed, and the height follows the content as buttons are added.
            SizeToContent = SizeToContent.Height;
            // Added first, so the alert list sits above the buttons in the panel.
            panel.Children.Add(new AlertListView { DataContext = new AlertListViewModel(alertManager, host) });
            AddButton("Show an alert", () => alertManager.ShowAlert("An alert shown through AlertManager", AlertType.Info, null));
            // The code toggles as loaded without settings: document retention is off.
            AddButton("Settings", () => Show(new SettingsMenuWindow(host, new LicenseValidationService(new NoLicense()), new CodeToggles())));
            AddButton("Edit retention of the documents", () =>
            {
                // The dialog receives the host's document list.
                var viewModel = new EditRetentionDialogViewModel(host.Documents);
                Show(new EditRetentionDialog(viewModel));
                // Show blocks until the dialog closes, so Confirmed is read after the user has
                // answered.
                alertManager.ShowAlert("Retention changed: " + viewModel.Confirmed, AlertType.AlertWithTimer, null);
            });
            AddButton("Specify retention for an import", () =>
            {
                // Only the document count is passed, not the documents themselves.
                var viewModel = new SpecifyRetentionDialogViewModel(host.Documents.Count);
                Show(new SpecifyRetentionDialog(viewModel));
                alertManager.ShowAlert("Retention chosen: " + (viewModel.Confirmed ? viewModel.SelectedRetentionType.ToString() : "none"), AlertType.AlertWithTimer, null);
            });
            AddButton("Manage temporary documents", () =>
            {
                var viewModel = new ManageTemporaryDocumentsDialogViewModel(host, LogManager.GetLogger(typeof(ExampleWindow)));
                // The dialog opens only when ShouldShow is true. The return then keeps the "no
                // document" alert from also appearing.
                if (viewModel.ShouldShow())
                {
                    Show(new ManageTemporaryDocumentsDialog(viewModel));
                    return;
                }
                alertManager.ShowAlert("No document is past its archive date", AlertType.AlertWithTimer, null);
            });
            AddButton("Revert migration", () =>
            {
                // Always opened with RestoreLegacyXml.
                var viewModel = new RevertMigrationWindowViewModel(RevertMigrationType.RestoreLegacyXml);
                Show(new RevertMigrationWindow(viewModel));
                // Read after the modal dialog has closed.
                alertManager.ShowAlert("Revert accepted: " + viewModel.Accepted, AlertType.AlertWithTimer, null);
            });
            Content = panel;
        }

        private void AddButton(string text, Action click)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 4, 0, 0) };
            // The sender and event arguments are dropped, and click runs on each press.
            button.Click += (sender, e) => click();
            panel.Children.Add(button);
        }

        private void Show(Window dialog)
        {
            // The owner is set before showing, so the dialog stays in front of this window and
            // minimizes with it.
            dialog.Owner = this;
            // Modal: this returns only after the dialog closes, which the handlers rely on to read
            // its result.
            dialog.ShowDialog();
        }
    }
}
