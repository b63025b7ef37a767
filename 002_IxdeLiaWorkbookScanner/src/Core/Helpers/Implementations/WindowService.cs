/*
 * Creates WPF windows owned by the application's main window: a cancellable progress window,
 * returned unshown inside a WindowHandler, plus a one-button message box and the access-restricted
 * dialog, both shown modally.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using IxdeLia.CommonControls;
using IxdeLia.CommonControls.MessageBox;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.Views;

namespace IxdeLia.WorkbookScanner.Core.Helpers.Implementations
{
    public class WindowService : IWindowService
    {
        public WindowHandler CreateModalProgressWindow(string header, string message, Action afterCancelAction)
        {
            WpfProgressWindow progressWindow = new WpfProgressWindow(null)
            {
                Message = message,
                Header = header,
                Owner = Application.Current.MainWindow,
            };

            // Delegates run in the order they were combined, so cancelling first closes the window
            // through CloseWithWait and then runs afterCancelAction; a null afterCancelAction
            // leaves only the close.
            Action progressWindowCancelAction = () => { progressWindow.CloseWithWait(); };
            progressWindowCancelAction += afterCancelAction;

            progressWindow.CancelCommand = new RelayCommand(progressWindowCancelAction);
            // The caller shows it through WindowHandler.ShowDialog, which blocks until the window
            // closes.
            return new WindowHandler(progressWindow);
        }

        public void ShowMessageBox(string header, string message)
        {
            // The single OK button is flagged as both the default and the cancel button.
            var okBtn = new MessageBoxButtonViewModel(MessageBoxButtonType.Ok, CommonControls.Properties.Resources.MessageBox_OkButton, isCancel: true, isDefault: true, isDelete: false);
            var window = new MessageBoxWindow(new MessageBoxWindowViewModel(new[] { okBtn }, title: header, header: header, message: message, image: MessageBoxImage.None));
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        public void ShowAccessRestrictedPopUp(string restrictedFolders)
        {
            AccessRestrictedDialog dialog = new AccessRestrictedDialog {
                RestrictedFolders = restrictedFolders,
                Owner = Application.Current.MainWindow
            };
            dialog.ShowDialog();
        }
    }
}
