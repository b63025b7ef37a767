/*
 * A date picker that shows configurable watermark text, defaulting to "Select a date". Once the
 * template is applied, it keeps the template's text box part, and on each render it writes
 * WatermarkText into that box's watermark content control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace IxdeLia.Wpf.CustomControls.DatePickers
{
    public class CustomDatePicker : DatePicker
    {
        private DatePickerTextBox _datePickerTextBox;

        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register(nameof(WatermarkText), typeof(string), typeof(CustomDatePicker),
            new PropertyMetadata("Select a date"));

        public string WatermarkText
        {
            get => (string)GetValue(WatermarkTextProperty);
            set => SetValue(WatermarkTextProperty, value);
        }

        public CustomDatePicker()
        {
            // Picks up a style resource keyed by the DatePicker type, which implicit style lookup
            // would otherwise skip for a derived type. As a resource reference, it also follows
            // later changes to that resource.
            SetResourceReference(StyleProperty, typeof(DatePicker));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _datePickerTextBox = GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            // Builds the text box's own template now, so that PART_Watermark can be found inside
            // it during OnRender.
            _datePickerTextBox.ApplyTemplate();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_datePickerTextBox == null)
            {
                return;
            }

            var horizontalWatermark = _datePickerTextBox.Template.FindName("PART_Watermark", _datePickerTextBox) as ContentControl;
            horizontalWatermark.Content = WatermarkText;
        }
    }
}
