/*
 * A bare control whose only declared property is Orientation, vertical by default; its look comes
 * entirely from the style found through the default style key set in the static constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxdeLia.Wpf.CustomControls
{
    public class SelectionIndicator : Control
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(SelectionIndicator),
            new PropertyMetadata(Orientation.Vertical));

        static SelectionIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionIndicator),
                new FrameworkPropertyMetadata(typeof(SelectionIndicator)));
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }
}
