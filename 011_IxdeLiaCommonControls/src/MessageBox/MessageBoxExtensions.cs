using System;
using System.Windows;
using System.Windows.Interop;

namespace IxdeLia.CommonControls.MessageBox
{
    /// <summary>
    /// This class contains methods for creating and showing custom message boxes
    /// </summary>
    public static class MessageBoxExtensions
    {
        /// <summary>
        /// Shows a message box
        /// This method works the same way as <see cref="System.Windows.MessageBox.Show(string, string, MessageBoxButton, MessageBoxImage)"/>
        /// </summary>
        /// <param name="ownerHwnd">
        /// This is the owner of the message box, (main window of the applciation),
        /// This is needed so this message box appears on the same portion of the screen as the main window (or user chosen window)
        /// And also in case someone tries to close the application while the message is displayed,
        /// The application will ask for confirmation first because the message box is a child window of the main window
        /// </param>
        /// <param name="viewModel">
        /// The content of this message box object, which is used to generate the window and display it
        /// </param>
        /// <returns>
        /// <see cref="MessageBoxButtonType"/>
        /// </returns>
        public static MessageBoxButtonType ShowMessageBox(nint ownerHwnd, MessageBoxWindowViewModel viewModel)
        {
            // No startup location is set here, so the window keeps the location defined in its own
            // markup.
            return ShowMessageBox(ownerHwnd, new MessageBoxWindow(viewModel));
        }

        /// <summary>
        /// Shows a message box
        /// This method works the same way as <see cref="System.Windows.MessageBox.Show(string, string, MessageBoxButton, MessageBoxImage)"/>
        /// </summary>
        /// <param name="ownerHwnd">
        /// This is the owner of the message box, (main window of the applciation),
        /// This is needed so this message box appears on the same portion of the screen as the main window (or user chosen window)
        /// And also in case someone tries to close the application while the message is displayed,
        /// The application will ask for confirmation first because the message box is a child window of the main window
        /// </param>
        /// <param name="viewModel">
        /// The content of this message box object, which is used to generate the window and display it
        /// </param>
        /// <param name="startupLocation">
        /// Specifies the position of the message box
        /// </param>
        /// <returns>
        /// <see cref="MessageBoxButtonType"/>
        /// </returns>
        public static MessageBoxButtonType ShowMessageBox(nint ownerHwnd, MessageBoxWindowViewModel viewModel, WindowStartupLocation startupLocation)
        {
            return ShowMessageBox(ownerHwnd, new MessageBoxWindow(viewModel) { WindowStartupLocation = startupLocation });
        }

        /// <summary>
        /// When ownerHwnd is IntPtr.Zero, no owner is set and the box is shown without a parent
        /// window.
        /// </summary>
        private static MessageBoxButtonType ShowMessageBox(IntPtr ownerHwnd, MessageBoxWindow messageBox)
        {
            if (ownerHwnd != IntPtr.Zero)
            {
                // A raw window handle is used as the owner, so an owner that is not a WPF window
                // can still be assigned.
                WindowInteropHelper interopHelper = new WindowInteropHelper(messageBox);
                interopHelper.Owner = ownerHwnd;
            }

            // ShowDialog blocks until the window closes; its bool result is ignored and the
            // pressed button comes from Result.
            _ = messageBox.ShowDialog();

            return messageBox.Result;
        }
    }
}
