using ObreLix.Interfaces;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObreLix.Resources.CustomComponents
{
    /// <summary>
    /// Derives from window its used for standard childwindows
    /// </summary>
    public class ChildWindow : Window
    {
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Activating the owner before closing hands focus back to it, so another application
            // does not come to the front.
            Owner?.Activate();
            base.OnClosing(e);
        }
    }
}
