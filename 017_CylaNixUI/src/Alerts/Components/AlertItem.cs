/*
 * Plain data for one alert. AlertManager fills it, keys its lookups by Id, and stores the item
 * itself as a dictionary key.
 */
using System;
using IxdeLia.Wpf.CustomControls.Alerts;

namespace CylaNix.UI.Alerts.Components
{
    public class AlertItem
    {
        public string Message { get; set; }
        public AlertType Type { get; set; }
        public DateTimeOffset Time { get; set; }
        public bool IsDismissible { get; set; }
        public string Id { get; set; }
    }
}
