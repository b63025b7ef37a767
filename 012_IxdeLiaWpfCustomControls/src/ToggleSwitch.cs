/*
 * ToggleButton subclass that adds checked and unchecked captions and a button size for its theme
 * template; the on, off and toggling behaviour all come from ToggleButton.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace IxdeLia.Wpf.CustomControls
{
    public class ToggleSwitch : ToggleButton
    {
        public static readonly DependencyProperty IsCheckedTextProperty;
        public static readonly DependencyProperty NotCheckedTextProperty;
        public static readonly DependencyProperty ButtonWidthProperty;
        public static readonly DependencyProperty ButtonHeightProperty;

        static ToggleSwitch()
        {
            // Registered without metadata, so both captions default to null and both sizes to 0
            // until they are set or styled.
            IsCheckedTextProperty = DependencyProperty.Register("IsCheckedText", typeof(string), typeof(ToggleSwitch));
            NotCheckedTextProperty = DependencyProperty.Register("NotCheckedText", typeof(string), typeof(ToggleSwitch));
            ButtonWidthProperty = DependencyProperty.Register("ButtonWidth", typeof(double), typeof(ToggleSwitch));
            ButtonHeightProperty = DependencyProperty.Register("ButtonHeight", typeof(double), typeof(ToggleSwitch));
            // Points the default style lookup at the ToggleSwitch theme style rather than the
            // plain ToggleButton one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }

        public string IsCheckedText
        {
            get => (string)GetValue(IsCheckedTextProperty);
            set => SetValue(IsCheckedTextProperty, value);
        }

        public string NotCheckedText
        {
            get => (string)GetValue(NotCheckedTextProperty);
            set => SetValue(NotCheckedTextProperty, value);
        }

        public double ButtonWidth
        {
            get => (double)GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }

        public double ButtonHeight
        {
            get => (double)GetValue(ButtonHeightProperty);
            set => SetValue(ButtonHeightProperty, value);
        }
    }
}
