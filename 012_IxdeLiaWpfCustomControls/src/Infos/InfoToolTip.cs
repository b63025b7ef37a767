/*
 * Control that only declares bindable values for its template to show: a tooltip title and
 * message, a text, and an icon glyph with its own font weight and size. Nothing is computed here.
 * Unlike TextWithIcon and ToggleSwitch, it does not override the default style key, so no theme
 * style keyed by this type is picked up. Its look must come from a style supplied in resources or
 * set on the instance.
 */
using System.Windows;
using System.Windows.Controls;
using IxdeLia.Wpf.Common.Extensions;

namespace IxdeLia.Wpf.CustomControls.Infos
{
    public class InfoTooltip : Control
    {
        /// <summary>
        /// Both tooltip strings default to an empty string, while Text below defaults to null, so a
        /// template that tests for null treats them differently.
        /// </summary>
        public static readonly DependencyProperty ToolTipTitleProperty = DependencyProperty.Register(nameof(ToolTipTitle),
            typeof(string), typeof(InfoTooltip), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ToolTipMessageProperty =
            DependencyProperty.Register(nameof(ToolTipMessage), typeof(string), typeof(InfoTooltip), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to IconGlyph.Empty, not None as TextWithIcon does.
        /// </summary>
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
            nameof(Glyph), typeof(IconGlyph), typeof(InfoTooltip), new PropertyMetadata(IconGlyph.Empty));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(InfoTooltip), new PropertyMetadata(null));

        public static readonly DependencyProperty GlyphFontWeightProperty = DependencyProperty.Register(
            nameof(GlyphFontWeight), typeof(FontWeight), typeof(InfoTooltip), new PropertyMetadata(default(FontWeight)));

        /// <summary>
        /// A plain double with default 0; it is separate from the control's FontSize and does not
        /// take its value from it.
        /// </summary>
        public static readonly DependencyProperty GlyphFontSizeProperty = DependencyProperty.Register(nameof(GlyphFontSize),
            typeof(double), typeof(InfoTooltip), new PropertyMetadata(default(double)));

        public string ToolTipTitle
        {
            get => (string)GetValue(ToolTipTitleProperty);
            set => SetValue(ToolTipTitleProperty, value);
        }

        public string ToolTipMessage
        {
            get => (string)GetValue(ToolTipMessageProperty);
            set => SetValue(ToolTipMessageProperty, value);
        }

        public IconGlyph Glyph
        {
            get => (IconGlyph)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public FontWeight GlyphFontWeight
        {
            get => (FontWeight)GetValue(GlyphFontWeightProperty);
            set => SetValue(GlyphFontWeightProperty, value);
        }

        public double GlyphFontSize
        {
            get => (double)GetValue(GlyphFontSizeProperty);
            set => SetValue(GlyphFontSizeProperty, value);
        }
    }
}
