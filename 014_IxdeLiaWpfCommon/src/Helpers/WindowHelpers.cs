using System.Windows;
using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Helpers
{
    public static class WindowHelpers
    {
        // for the multiple screens / different resolution scenario >> covert relative points to points for synchonizing position
        public static double GetCurrentDpiFactor(Window window)
        {
            // Vertical device scale, for example 1.5 at 144 DPI; the window must already be shown.
            return PresentationSource.FromVisual(window).CompositionTarget.TransformToDevice.M22;
        }
    }
}
