/*
 * Binds one AlertItem to the UI. Type, Message and IsDismissible are copied once at construction;
 * AlertListViewModel creates fresh instances on every update. CloseCommand runs Close, and
 * OnClosed tells the listener to remove the alert from the manager.
 */
using System;
using System.Windows.Input;
using IxdeLia.Wpf.CustomControls.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CylaNix.UI.Alerts.Components
{
    public class AlertViewModel : ObservableObject
    {
        public event EventHandler OnClosed;
        private AlertType type;
        private string message;
        private bool isDismissible;
        public ICommand CloseCommand { get; }
        public AlertItem AlertItem { get; private set; }
        public AlertType Type
        {
            get => type;
            set => SetProperty(ref type, value);
        }

        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        public bool IsDismissible
        {
            get => isDismissible;
            set => SetProperty(ref isDismissible, value);
        }

        /// <summary>
        /// Without an AlertItem, the AlertItem property stays null; only the other constructor sets
        /// it.
        /// </summary>
        public AlertViewModel()
        {
            CloseCommand = new RelayCommand(Close);
        }

        public AlertViewModel(AlertItem alertItem) : this()
        {
            Type = alertItem.Type;
            Message = alertItem.Message;
            IsDismissible = alertItem.IsDismissible;
            AlertItem = alertItem;
        }

        public void Close()
        {
            // The visible content is blanked at once, before the manager's update rebuilds the
            // list without this alert.
            Type = AlertType.None;
            Message = string.Empty;
            IsDismissible = true;
            OnClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
