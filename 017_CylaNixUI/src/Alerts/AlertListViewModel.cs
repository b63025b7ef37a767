/*
 * Connects an IAlertManager to the bound alert list. The constructor subscribes to the manager's
 * AlertsUpdated event. Each update rebuilds Alerts on the UI thread from the manager's list, wires
 * each alert's close event back to the manager, and then re-raises AlertsUpdated. Dispose only
 * detaches from the manager.
 */
using System;
using System.Collections.ObjectModel;
using CylaNix.UI.Alerts.Components;
using CylaNix.UI.Alerts.Services;
using CylaNix.UI.Infrastructure;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CylaNix.UI.Alerts
{
    public class AlertListViewModel : ObservableObject, IDisposable
    {
        private readonly IAlertManager alertManager;
        private readonly IDispatcher dispatcher;
        public event EventHandler<System.Collections.Generic.List<AlertItem>> AlertsUpdated;
        private ObservableCollection<AlertViewModel> alerts = new();
        public ObservableCollection<AlertViewModel> Alerts
        {
            get => alerts;
            set => SetProperty(ref alerts, value);
        }

        public AlertListViewModel(IAlertManager alertManager, IDispatcher dispatcher)
        {
            this.alertManager = alertManager;
            this.dispatcher = dispatcher;
            this.alertManager.AlertsUpdated += AlertManagerOnAlertsUpdated;
        }

        private void AlertManagerOnAlertsUpdated(object sender, System.Collections.Generic.List<AlertItem> alertItems)
        {

                // The manager can raise its event from a timer thread, and a WPF-bound
                // ObservableCollection must be changed on the UI thread.
                dispatcher.InvokeOnUiThread(() =>
                {
                    // Handlers are unhooked before clearing, so discarded view models no longer
                    // call back into the manager.
                    foreach (var alert in Alerts)
                    {
                        alert.OnClosed -= Alert_OnClosed;
                    }

                    Alerts.Clear();

                    foreach (var alertItem in alertItems)
                    {
                        AlertViewModel alert = new AlertViewModel(alertItem);
                        alert.OnClosed += Alert_OnClosed;
                        Alerts.Add(alert);
                    }

                    // This is raised after the collection is rebuilt, on the UI thread, with the
                    // same list the manager sent.
                    AlertsUpdated?.Invoke(this, alertItems);
                });
        }

        /// <summary>
        /// Closing goes through the manager, which raises AlertsUpdated; the resulting rebuild
        /// removes this alert from the list.
        /// </summary>
        private void Alert_OnClosed(object sender, EventArgs e)
        {
            if (sender is not AlertViewModel alert) return;
            alertManager.CloseAlert(alert.AlertItem.Id);
        }

        public void Dispose()
        {
            alertManager.AlertsUpdated -= AlertManagerOnAlertsUpdated;
        }
    }
}
