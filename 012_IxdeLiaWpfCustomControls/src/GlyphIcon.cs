/*
 * A templated control exposing one IconGlyph property, Glyph, which defaults to IconGlyph.None.
 * The static constructor makes WPF look up its default style by the GlyphIcon type.
 */
namespace IxdeLia.Wpf.CustomControls;

using System.Windows;
using System.Windows.Controls;
using IxdeLia.Wpf.Common.Extensions;

public class GlyphIcon : Control
{
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(nameof(Glyph), typeof(IconGlyph), typeof(GlyphIcon), new PropertyMetadata(IconGlyph.None));
    
    static GlyphIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GlyphIcon), new FrameworkPropertyMetadata(typeof(GlyphIcon)));   
    }
    
    public IconGlyph Glyph
    {
        get => (IconGlyph)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }
}
