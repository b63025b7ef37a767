using ObreLix.Interfaces;
using System;
using System.Windows;
using System.Windows.Interop;
using Screen = System.Windows.Forms.Screen;

namespace ObreLix.Resources.CustomComponents
{
    /// <summary>
    /// Supports the placement of a child window whenever the main application window is moved or changes size
    /// It also overrides the normal Window.Close method to remove the event handlers
    /// </summary>
    public class CenterChildWindow : ChildWindow, IClosable
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="CenterChildWindow"/> class.
        /// </summary>
        public CenterChildWindow()
        {
            // Intercept main window events, so that you can center your child window
            System.Windows.Application.Current.MainWindow.LocationChanged += OnLocationChanged;
            // These handlers stay attached until this window closes, so the main window keeps
            // this window alive until then.
            System.Windows.Application.Current.MainWindow.SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// A replacement for Window.Close to disconnect events
        /// </summary>
        public new void Close()
        {
            // Remove events, so no memory leaks
            System.Windows.Application.Current.MainWindow.LocationChanged -= OnLocationChanged;
            // Closing through the Window base type skips this method, because it is hidden with
            // new rather than overridden; OnClosed below removes the handlers in that case.
            System.Windows.Application.Current.MainWindow.SizeChanged -= OnSizeChanged;
            base.Close();
        }

        /// <summary>
        /// Disconnects the main window events however the window was closed.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            System.Windows.Application.Current.MainWindow.LocationChanged -= OnLocationChanged;
            System.Windows.Application.Current.MainWindow.SizeChanged -= OnSizeChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// Called when the main application window has its position changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnLocationChanged(object sender, EventArgs e)
        {
            Center(this);
        }

        /// <summary>
        /// Called when the main application window has its size changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
                
            // When maximized, Left and Top are ignored and ActualWidth/ActualHeight give the real
            // size, so centering works from the size alone.
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {

                // Example: a 1920x1080 maximized main window and a 400x300 child give Left 760 and
                // Top 390.
                double halfMainWindowWidth = Application.Current.MainWindow.ActualWidth / 2;
                double halfMainWindowHeight = Application.Current.MainWindow.ActualHeight / 2;

                Left = halfMainWindowWidth - (this.ActualWidth / 2);
                Top = halfMainWindowHeight - (this.ActualHeight / 2);

                Screen primaryScreen = Screen.PrimaryScreen;
                Screen thisWindowScreen = Screen.FromHandle(new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);

                // On a secondary monitor the offset is shifted by the primary screen's working
                // width; this assumes that monitor sits to the right of the primary one.
                if(primaryScreen.DeviceName != thisWindowScreen.DeviceName)
                {
                    Left = primaryScreen.WorkingArea.Width + (halfMainWindowWidth - (this.ActualWidth / 2));
                    Top = halfMainWindowHeight - (this.ActualHeight / 2);
                }
            }
            else
            {
                Center(this);
            }

        }

        /// <summary>
        /// Centers the specified window
        /// </summary>
        /// <param name="window">The window.</param>
        private void Center(Window window)
        {
            // Width and Height are the set sizes, not ActualWidth/ActualHeight, so NaN from
            // auto-sizing would give a NaN position.
            Point p = new Point(Application.Current.MainWindow.Left + Application.Current.MainWindow.Width/2, Application.Current.MainWindow.Top + Application.Current.MainWindow.Height/2);
            window.Left = p.X - window.Width/2;
            window.Top = p.Y -  window.Height/2;

        }
    }
}
