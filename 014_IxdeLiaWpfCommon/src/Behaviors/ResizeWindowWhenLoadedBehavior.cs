/*
 * Once a window has loaded, caps its height to the working area of the screen it is on and moves
 * it down if its Top is negative. The handler then unsubscribes in the finally block, so it runs
 * only for the first Loaded, even if it fails.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using IxdeLia.Wpf.Common.Helpers;
using Microsoft.Xaml.Behaviors;
using Screen = System.Windows.Forms.Screen;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public class ResizeWindowWhenLoadedBehavior : Behavior<Window>
    {
        private const int WINDOW_TOP_BORDER_THICKNESS_MARGIN = 2;

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            base.OnAttached();
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var windowScreen = Screen.FromHandle(new WindowInteropHelper(AssociatedObject).Handle);
                var currentDpiFactor = WindowHelpers.GetCurrentDpiFactor(AssociatedObject);
                // WorkingArea comes from Windows Forms in pixels, and dividing by the DPI factor
                // turns it into WPF units, e.g. 1040 / 1.25 = 832.
                AssociatedObject.MaxHeight = windowScreen.WorkingArea.Height / currentDpiFactor;

                // A negative Top places part of the window above the coordinate origin, so Top is
                // set to the small margin instead.
                if (AssociatedObject.Top < 0)
                {
                    AssociatedObject.WindowStartupLocation = WindowStartupLocation.Manual;
                    AssociatedObject.Top = WINDOW_TOP_BORDER_THICKNESS_MARGIN;
                }
            }
            catch (System.Exception exception)
            {
                Services.GetLogger()?.Error($"{nameof(ResizeWindowWhenLoadedBehavior)} - {nameof(AssociatedObject_Loaded)}", exception);
            }
            finally
            {
                AssociatedObject.Loaded -= AssociatedObject_Loaded;
            }
        }
    }
}
