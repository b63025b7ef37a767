/*
 * Queues alerts and shows at most MaxAlertListCount of them at a time. Alerts are keyed by id, so
 * showing an existing id updates it in place. Closing an alert frees a slot that is filled from
 * the queue. Each change raises AlertsUpdated with the displayed alerts, newest first.
 * AlertWithTimer alerts close themselves after DismissIntervalMs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxdeLia.Wpf.CustomControls.Alerts;
using CylaNix.UI.Alerts.Components;

namespace CylaNix.UI.Alerts.Services
{
    public class AlertManager : IAlertManager
    {
        /// <summary>
        /// This lock guards the plain collections displayedAlerts and closedQueuedAlerts.
        /// </summary>
        private readonly object lockObject = new();
        private readonly ConcurrentQueue<AlertItem> alertsToShow = new();
        private readonly List<AlertItem> displayedAlerts = new();
        private readonly ConcurrentDictionary<AlertItem, Timer> timers = new();
        /// <summary>
        /// Maps ids to both queued and displayed alerts until each is closed.
        /// </summary>
        private readonly ConcurrentDictionary<string, AlertItem> namedItems = new();
        /// <summary>
        /// Holds alerts closed while still queued, so dequeuing discards them instead of displaying
        /// them.
        /// </summary>
        private readonly HashSet<AlertItem> closedQueuedAlerts = new();

        public int DismissIntervalMs { get; set; } = 3000;
        public int MaxAlertListCount { get; set; } = 3;

        public void ShowAlert(string message, AlertType alertType, string id, bool isDismissible = true)
        {
            // A null id gets a GUID, which makes the alert unaddressable by the caller.
            id ??=  Guid.NewGuid().ToString();
            bool isNewAlert = !namedItems.TryGetValue(id, out AlertItem alertItem);
            if (isNewAlert)
            {
                alertItem = new AlertItem();
                alertsToShow.Enqueue(alertItem);
                namedItems.TryAdd(id, alertItem);
                alertItem.Id = id;
            }

            alertItem.Message = message;
            alertItem.Type = alertType;
            alertItem.Time = DateTimeOffset.Now;
            alertItem.IsDismissible = isDismissible;

            // An updated alert that is still queued raises no event; its new values appear when it
            // is dequeued.
            if (isNewAlert)
            {
                UpdateAlertList();
                return;
            }

            UpdateExistingAlert(alertItem);
        }

        public void CloseAlert(string alertId)
        {
            lock (lockObject)
            {
                if (!namedItems.TryGetValue(alertId, out AlertItem alertItem)) return;
                namedItems.TryRemove(alertId, out _);
                // If the alert is not displayed, it is still in the queue, which cannot remove
                // items, so it is marked as closed there.
                if (!displayedAlerts.Remove(alertItem)) closedQueuedAlerts.Add(alertItem);
            }
            // The update is forced so the event fires even when no queued alert moves up. For
            // example, with 3 displayed and 2 queued, closing one displays the next.
            UpdateAlertList(true);
        }

        public event EventHandler<List<AlertItem>> AlertsUpdated;

        private void UpdateExistingAlert(AlertItem alertItem)
        {
            bool isDisplayed = false;
            lock (lockObject)
            {
                if (displayedAlerts.Contains(alertItem))
                {
                    SetTimerIfNeeded(alertItem.Type, alertItem);
                    isDisplayed = true;
                }
            }

            if (isDisplayed) OnAlertsUpdated();
        }

        private void UpdateAlertList(bool force = false, AlertItem updatedItem = null)
        {
            bool listUpdated = force;
            lock (lockObject)
            {
                // Fills free slots in queue order; with MaxAlertListCount 3 and 5 queued, only the
                // first 3 are displayed.
                while (displayedAlerts.Count < MaxAlertListCount && alertsToShow.TryDequeue(out AlertItem alertItem))
                {
                    if (closedQueuedAlerts.Remove(alertItem)) continue;
                    displayedAlerts.Add(alertItem);
                    SetTimerIfNeeded(alertItem.Type, alertItem);
                    listUpdated = true;
                }
            }

            if (listUpdated) OnAlertsUpdated();
        }

        protected void OnAlertsUpdated()
        {
            List<AlertItem> alerts = new();
            lock (lockObject)
            {
                // A sorted copy is taken under the lock, and the event is raised outside it with
                // that snapshot.
                alerts = displayedAlerts.OrderByDescending(a => a.Time).ToList();
            }
            AlertsUpdated?.Invoke(this, alerts);
        }


        private void SetTimerIfNeeded(AlertType alertType, AlertItem alertItem)
        {
            if (alertType != AlertType.AlertWithTimer) return;
            // This one-shot timer has an infinite period, so it fires once after DismissIntervalMs
            // (3000 ms by default), on a thread-pool thread.
            Timer timer = new Timer(DismissAlert, alertItem, DismissIntervalMs, Timeout.Infinite);
            timers.TryAdd(alertItem, timer);
        }

        private void DismissAlert(object state)
        {
            if (state is not AlertItem alertItem) return;

            // Closing an id that was already closed returns without an event; the timer is still
            // removed and disposed.
            CloseAlert(alertItem.Id);

            if (!timers.TryRemove(alertItem, out Timer timer)) return;
            timer.Dispose();
        }
    }
}
