using System.Windows;

namespace IxdeLia.WorkbookScanner.Core.Helpers.Interfaces
{
    public class WindowHandler
    {
        private readonly Window window;

        /// <summary>
        /// With no window, ShowDialog and Close do nothing, so callers never need a null check.
        /// </summary>
        public WindowHandler(Window window = null)
        {
            this.window = window;
        }

        /// <note>
        /// Shows the window using Window's ShowDialog.
        /// Blocks the calling code until the window is closed.
        /// </note>
        public void ShowDialog()
        {
            window?.ShowDialog();
        }

        public void Close()
        {
            window?.Close();
        }
    }
}
