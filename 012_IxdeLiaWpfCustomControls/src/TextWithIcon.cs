/*
 * Templated control that declares an icon glyph, its text, the glyph's foreground and background
 * brushes, and a style for the text, all for its theme template to bind to; it computes nothing
 * itself.
 */
using IxdeLia.Wpf.Common.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxdeLia.Wpf.CustomControls
{
    public class TextWithIcon : Control
    {
        /// <summary>
        /// Defaults to IconGlyph.None, so an icon is always shown even when none is set.
        /// </summary>
        public static readonly DependencyProperty GlyphIconProperty = DependencyProperty.Register("GlyphIcon", typeof(IconGlyph), typeof(TextWithIcon), new PropertyMetadata(IconGlyph.None));
        /// <summary>
        /// The names are given as strings, so each must match its CLR property below for XAML and
        /// bindings to find it.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextWithIcon), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Both brush properties are registered without metadata, so they default to null. Because
        /// they are typed SolidColorBrush, they will not accept gradient or image brushes.
        /// </summary>
        public static readonly DependencyProperty GlyphForegroundProperty = DependencyProperty.Register("GlyphForeground", typeof(SolidColorBrush), typeof(TextWithIcon));
        public static readonly DependencyProperty GlyphBackgroundProperty = DependencyProperty.Register("GlyphBackground", typeof(SolidColorBrush), typeof(TextWithIcon));
        public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register("TextStyle", typeof(Style), typeof(TextWithIcon), new PropertyMetadata(null));

        static TextWithIcon()
        {
            // Makes WPF look up the theme style keyed by TextWithIcon instead of the one for the
            // base Control; this must run before any instance is created, which a static
            // constructor guarantees.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextWithIcon), new FrameworkPropertyMetadata(typeof(TextWithIcon)));
        }

        public IconGlyph GlyphIcon
        {
            get => (IconGlyph)GetValue(GlyphIconProperty);
            set => SetValue(GlyphIconProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public SolidColorBrush GlyphForeground
        {
            get => (SolidColorBrush)GetValue(GlyphForegroundProperty);
            set => SetValue(GlyphForegroundProperty, value);
        }

        public SolidColorBrush GlyphBackground
        {
            get => (SolidColorBrush)GetValue(GlyphBackgroundProperty);
            set => SetValue(GlyphBackgroundProperty, value);
        }

        public Style TextStyle
        {
            get => (Style)GetValue(TextStyleProperty);
            set => SetValue(TextStyleProperty, value);
        }
    }
}
