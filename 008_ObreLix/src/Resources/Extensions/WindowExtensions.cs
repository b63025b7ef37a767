using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Screen = System.Windows.Forms.Screen;

namespace ObreLix.Resources.Extensions
{
    public static class WindowExtensions
    {
        public static bool AdjustWindowIfNotOnScreen(this Window window)
        {
            var piData = VisualTreeHelper.GetDpi(window);
            bool isOnNoScreen = false;

            foreach (var screen in Screen.AllScreens)
            {
                // Only the top-left corner is tested, so a window whose corner lies off every
                // screen returns false and is not moved.
                if (screen.WorkingArea.Contains((int)window.Left, (int)window.Top))
                {
                    isOnNoScreen = true;

                    // Make sure the title bar is accessible fully on the left side
                    if (window.Left <= screen.WorkingArea.Left / piData.DpiScaleX) window.Left += window.ActualWidth;

                    // The bottom of the dialog will be as low as the lowest screen
                    if (window.Top + window.ActualHeight >= screen.WorkingArea.Bottom / piData.DpiScaleY) window.Top -= window.ActualHeight;

                    // The right side will be as right as the left most screen ends
                    if (window.Left + window.ActualWidth >= screen.WorkingArea.Right / piData.DpiScaleX) window.Left -= window.ActualWidth;

                    // The name reads backwards: true means the window was found on a screen.
                    return isOnNoScreen;
                }
            }

            return isOnNoScreen;
        }
    }
}
