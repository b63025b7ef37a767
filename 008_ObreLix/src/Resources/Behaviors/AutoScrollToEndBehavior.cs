/*
 * Keeps an InputField scrolled to its last line: while attached, every text change calls
 * ScrollToEnd, so newly appended text stays in view.
 */
using IxdeLia.Wpf.CustomControls;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;


namespace ObreLix.Resources.Behaviors
{
    public class AutoScrollToEndBehavior : Behavior<InputField>
    {
        protected override void OnAttached()
        {
            AssociatedObject.TextChanged += AssociatedObject_TextChanged;
        }

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as InputField;
            if (textbox != null)
            {
                textbox.ScrollToEnd();
            }
        }

        protected override void OnDetaching()
        {
            // Unhooking here stops a detached behavior from still scrolling the field.
            AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
        }
    }
}
