/*
 * A content control with an expanded flag and a three-state checked value. A mouse press toggles
 * the expansion. Checking the group forces it open, whether the value becomes true or null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxdeLia.Wpf.CustomControls.CheckBoxGroup
{
    public class CheckBoxGroup : ContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(CheckBoxGroup),
         new PropertyMetadata(false));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(CheckBoxGroup),
         new PropertyMetadata(false, IsCheckedCallback));

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// Runs after every change of IsChecked. For example, changing to null or true sets
        /// IsExpanded to true, while changing to false does nothing, so an unchecked group can stay
        /// open.
        /// </summary>
        private static void IsCheckedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CheckBoxGroup checkBoxGroup)
            {
                if (checkBoxGroup.IsChecked != false)
                {
                    checkBoxGroup.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Toggles for any mouse button, not only the left one, and does so before the base
        /// handling runs.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            IsExpanded = !IsExpanded;
            base.OnMouseDown(e);
        }
    }
}
