using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using IxdeLia.Wpf.Common.Extensions;

namespace IxdeLia.Wpf.CustomControls
{
    /// <summary>
    /// Represents a Button with drop-down Popup.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class PopupButton : Control
    {
        /// <summary>
        /// The default icon is IconGlyph.Empty, so the template can tell when no icon was set.
        /// </summary>
        public static readonly DependencyProperty GlyphIconProperty = DependencyProperty.Register("GlyphIcon",
            typeof(IconGlyph), typeof(PopupButton),
            new PropertyMetadata(IconGlyph.Empty));

        public static readonly DependencyProperty DownArrowTemplateProperty =
            DependencyProperty.Register(nameof(DownArrowTemplate), typeof(DataTemplate), typeof(PopupButton));

        public static readonly DependencyProperty GlyphIconTemplateProperty =
            DependencyProperty.Register(nameof(GlyphIconTemplate), typeof(DataTemplate), typeof(PopupButton));

        /// <summary>
        /// Transparent rather than null, so the arrow area still takes mouse hits before a brush is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ArrowBackgroundProperty = DependencyProperty.Register(
            nameof(ArrowBackground), typeof(Brush), typeof(PopupButton), new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// The arrow is hidden by default and only shows when a user of the control turns it on.
        /// </summary>
        public static readonly DependencyProperty ShowArrowProperty = DependencyProperty.Register(nameof(ShowArrow),
            typeof(bool), typeof(PopupButton), new PropertyMetadata(false));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(PopupButton));
        
        /// <summary>
        /// Content is kept as object, so any element or data can be given; how it is shown is left
        /// to the default style's template.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(PopupButton));
        static PopupButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupButton),
                new FrameworkPropertyMetadata(typeof(PopupButton)));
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
        /// Gets or sets whether the arrow button shows
        /// </summary>
        public bool ShowArrow
        {
            get => (bool)GetValue(ShowArrowProperty);
            set => SetValue(ShowArrowProperty, value);
        }

        /// <summary>
        /// Gets or sets the GlyphIcon.
        /// </summary>
        public IconGlyph GlyphIcon
        {
            get => (IconGlyph)GetValue(GlyphIconProperty);
            set => SetValue(GlyphIconProperty, value);
        }

        /// <summary>
        /// Gets or sets the Icon data template.
        /// </summary>
        public DataTemplate GlyphIconTemplate
        {
            get => (DataTemplate)GetValue(GlyphIconTemplateProperty);
            set => SetValue(GlyphIconTemplateProperty, value);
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
        /// Gets or sets the content of the control.
        /// </summary>
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
        
        /// <summary>
        /// Gets or sets the ArrowBackground for the drop-down arrow.
        /// </summary>
        public Brush ArrowBackground
        {
            get => (Brush)GetValue(ArrowBackgroundProperty);
            set => SetValue(ArrowBackgroundProperty, value);
        }
    }
}
