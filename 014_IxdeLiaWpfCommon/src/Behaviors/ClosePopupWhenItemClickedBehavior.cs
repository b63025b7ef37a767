/*
 * Attached to a MenuItem, the behavior reacts to a mouse button being released over the item: it
 * finds the Menu that contains the item in the visual tree and sets that Menu's Tag to false,
 * logging any failure instead of throwing.
 */
using System.Windows.Controls;
using System.Windows.Input;
using IxdeLia.Wpf.Common.Helpers;
using Microsoft.Xaml.Behaviors;

namespace IxdeLia.Wpf.Common.Behaviors
{
    public class ClosePopupWhenItemClickedBehavior : Behavior<MenuItem>
    {
        protected override void OnAttached()
        {
            // The tunneling Preview event reaches this handler before the item's own mouse-up
            // handling runs.
            AssociatedObject.PreviewMouseUp += AssociatedObject_MouseUp;
            base.OnAttached();
        }

        private void AssociatedObject_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var menu = VisualHelper.FindAncestor<Menu>(AssociatedObject);
                if (menu != null)
                {
                    menu.Tag = false;
                }
            }
            catch (System.Exception exception)
            {
                Services.GetLogger()?.Error(nameof(AssociatedObject_MouseUp), exception);
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseUp -= AssociatedObject_MouseUp;
            base.OnDetaching();
        }
    }
}
