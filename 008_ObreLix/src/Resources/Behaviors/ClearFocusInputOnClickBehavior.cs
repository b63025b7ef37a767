/*
 * Clears keyboard focus when a mouse button is pressed anywhere on the attached element except on
 * a TextBox, so clicking empty space takes focus out of an input.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ObreLix.Resources.Behaviors
{
    public class ClearFocusInputOnClickBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseDown += OnMouseDown;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseDown -= OnMouseDown;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element that was hit, not the element this behavior
            // is attached to.
            if (!(e.OriginalSource is TextBox))
            {
                Keyboard.ClearFocus();
            }
        }
    }
}
