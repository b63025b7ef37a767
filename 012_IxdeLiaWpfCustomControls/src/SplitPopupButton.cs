/*
 * A button with a second, drop-down button inside its template; a click on that inner part flips
 * the AttachablePopup open state stored on the outer button. OnApplyTemplate wires up the inner
 * part each time a template is applied. OnMouseDown marks handled any mouse press whose source has
 * no SplitPopupButton ancestor. Three of the brush settings default to transparent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IxdeLia.Wpf.Common;
using IxdeLia.Wpf.Common.Helpers;

namespace IxdeLia.Wpf.CustomControls
{
    /// <summary>
    /// Represents a Button with drop-down Popup.
    /// </summary>
    public class SplitPopupButton : Button
    {
        public static readonly DependencyProperty ArrowForegroundProperty = DependencyProperty.Register(
            nameof(ArrowForeground), typeof(Brush), typeof(SplitPopupButton), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty HighlightBrushProperty = DependencyProperty.Register(
            nameof(HighlightBrush), typeof(Brush), typeof(SplitPopupButton), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty ArrowBackgroundProperty = DependencyProperty.Register(
            nameof(ArrowBackground), typeof(Brush), typeof(SplitPopupButton), new PropertyMetadata(Brushes.Transparent));
        
        public static readonly DependencyProperty DownArrowTemplateProperty =
            DependencyProperty.Register(nameof(DownArrowTemplate), typeof(DataTemplate), typeof(SplitPopupButton));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(SplitPopupButton));

        /// <summary>
        /// Unlike the other brushes it has no default value, so it stays null until set.
        /// </summary>
        public static readonly DependencyProperty DividerBrushProperty = DependencyProperty.Register(
            nameof(DividerBrush), typeof(Brush), typeof(SplitPopupButton));
        static SplitPopupButton()
        {
            // Points the default style key at this type so the style keyed to it, not the Button
            // one, supplies the template searched in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitPopupButton),
                new FrameworkPropertyMetadata(typeof(SplitPopupButton)));
        }
        
        public Brush DividerBrush
        {
            get => (Brush)GetValue(DividerBrushProperty);
            set => SetValue(DividerBrushProperty, value);
        }
        
        public Brush ArrowForeground
        {
            get => (Brush)GetValue(ArrowForegroundProperty);
            set => SetValue(ArrowForegroundProperty, value);
        }

        public Brush HighlightBrush
        {
            get => (Brush)GetValue(HighlightBrushProperty);
            set => SetValue(HighlightBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the down arrow data template
        /// </summary>
        public DataTemplate DownArrowTemplate
        {
            get => (DataTemplate)GetValue(DownArrowTemplateProperty);
            set => SetValue(DownArrowTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets the corner radius of the control.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Gets or sets the ArrowBackground for the drop-down arrow.
        /// </summary>
        public Brush ArrowBackground
        {
            get => (Brush)GetValue(ArrowBackgroundProperty);
            set => SetValue(ArrowBackgroundProperty, value);
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part is looked up by name in the applied template; if it is missing or is not a
            // Button, the drop-down toggle is simply not wired.
            var dropDownButton = Template.FindName("PART_DropDownButton", this) as Button;
            if (dropDownButton != null)
            {
                dropDownButton.Click +=TogglePopup;
            }
        }
        
        /// <inheritdoc />
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            var dependencyObject = e.OriginalSource as DependencyObject;
            // The press is marked handled when FindAncestor finds no SplitPopupButton above the
            // element that raised it; base handling still runs afterwards.
            if (dependencyObject != null && dependencyObject.FindAncestor<SplitPopupButton>() == null)
            {
                e.Handled = true;
            }
            base.OnMouseDown(e);
        }
        
        private void TogglePopup(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the attached open flag from this button and writes back its inverse, so
                // each click on the drop-down part switches between open and closed.
                var isOpen = AttachablePopup.GetIsOpen(this);
                
                AttachablePopup.SetIsOpen(this, !isOpen);
                
                // Handling the Click here keeps it from bubbling on to Click handlers attached to
                // the split button itself.
                e.Handled = true;
            }
            catch (System.Exception ex)
            {
                // Errors from the attached property calls are logged if a logger is available, and
                // the click is then left unhandled.
                Services.GetLogger()
                    ?.Error($"{nameof(TogglePopup)}", ex);
            }
        }
    }
}
