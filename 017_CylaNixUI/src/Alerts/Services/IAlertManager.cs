/*
 * Contract for showing and closing alerts by id. AlertsUpdated delivers the current list of
 * displayed alerts.
 */
using System;
using System.Collections.Generic;
using IxdeLia.Wpf.CustomControls.Alerts;
using CylaNix.UI.Alerts.Components;

namespace CylaNix.UI.Alerts.Services
{
    public interface IAlertManager
    {
        void ShowAlert(string message, AlertType alertType, string id, bool isDismissible = true);
        void CloseAlert(string alertId);
        event EventHandler<List<AlertItem>> AlertsUpdated;
    }
}
