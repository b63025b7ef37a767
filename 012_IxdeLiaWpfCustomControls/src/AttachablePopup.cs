/*
 * Lets any element carry a popup's state and appearance as attached properties, and raises the
 * bubbling Opened and Closed routed events on that element when its attached IsOpen value changes.
 * IsOpen is the only property with a change callback. The other properties (content, data context,
 * padding, border, offsets, corner radius, brushes, shadow effect) are simply stored on the
 * element for whatever binds to them. Handlers for the two events are attached through the
 * Add/Remove methods, which act only on UIElement targets.
 */
namespace IxdeLia.Wpf.CustomControls;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

public class AttachablePopup
{
    /// <summary>
    /// With bubble routing, a handler on an ancestor of the element also receives Opened, unless an
    /// earlier handler marks the event handled.
    /// </summary>
    public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent(
        "Opened",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(AttachablePopup)
    );
    
    /// <summary>
    /// These Add/Remove pairs follow the Add{Event}Handler naming that WPF looks for when an
    /// attached event is used in XAML. A target that is not a UIElement is skipped without error,
    /// so the handler is simply not registered.
    /// </summary>
    public static void AddOpenedHandler(DependencyObject element, RoutedEventHandler handler)
    {
        if (element is UIElement uiElement)
        {
            uiElement.AddHandler(OpenedEvent, handler);
        }
    }
    
    public static void RemoveOpenedHandler(DependencyObject element, RoutedEventHandler handler)
    {
        if (element is UIElement uiElement)
        {
            uiElement.RemoveHandler(OpenedEvent, handler);
        }
    }

    /// <summary>
    /// Closed is registered the same way as Opened, with bubble routing and a plain
    /// RoutedEventHandler signature.
    /// </summary>
    public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
        "Closed",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(AttachablePopup)
    );

    public static void AddClosedHandler(DependencyObject element, RoutedEventHandler handler)
    {
        if (element is UIElement uiElement)
        {
            uiElement.AddHandler(ClosedEvent, handler);
        }
    }

    
    public static void RemoveClosedHandler(DependencyObject element, RoutedEventHandler handler)
    {
        if (element is UIElement uiElement)
        {
            uiElement.RemoveHandler(ClosedEvent, handler);
        }
    }

    #region Properties 
    
    /// <summary>
    /// IsOpen defaults to false and binds two-way by default, so a binding on it pushes changes
    /// made on the element back to its source without setting Mode explicitly.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.RegisterAttached(
            "IsOpen",
            typeof(bool),
            typeof(AttachablePopup),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));
    
    public static bool GetIsOpen(DependencyObject obj) => (bool)obj.GetValue(IsOpenProperty);

    public static void SetIsOpen(DependencyObject obj, bool value) => obj.SetValue(IsOpenProperty, value);

    /// <summary>
    /// WPF calls this only when the effective value changes, so setting true twice in a row raises
    /// Opened once. The callback casts d to UIElement, so d must be a UIElement for that cast to
    /// succeed.
    /// </summary>
    static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var uiElement = (UIElement)d;
        // Returns early unless the new value is a bool, before either event is raised.
        if (e.NewValue is not bool isOpen) return;
        if (uiElement == null) return;
        if (isOpen)
        {
            // Opened is raised first, so its handlers run synchronously before the element takes
            // keyboard focus. Focus returns false if the element cannot receive focus, for example
            // when it is not focusable or not visible.
            uiElement.RaiseEvent(new RoutedEventArgs(OpenedEvent));
            uiElement.Focus();
        }
        else
        {
            // Closing raises only Closed and leaves focus where it is.
            uiElement.RaiseEvent(new RoutedEventArgs(ClosedEvent));
        }
    }

    // ReSharper disable InconsistentNaming

    public static readonly DependencyProperty DataContextProperty =
        DependencyProperty.RegisterAttached("DataContext", typeof(object), typeof(AttachablePopup));

    /// <summary>
    /// This attached DataContext is separate from FrameworkElement.DataContext and is registered
    /// without the Inherits option, so descendants do not receive it through property value
    /// inheritance.
    /// </summary>
    public static object GetDataContext(DependencyObject obj) => obj.GetValue(DataContextProperty);

    public static void SetDataContext(DependencyObject obj, object value) => obj.SetValue(DataContextProperty, value);

    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.RegisterAttached("Content", typeof(object), typeof(AttachablePopup));

    public static object GetContent(DependencyObject obj) => obj.GetValue(ContentProperty);

    public static void SetContent(DependencyObject obj, object value) => obj.SetValue(ContentProperty, value);
    
    /// <summary>
    /// Because these are registered without metadata, Padding and BorderThickness default to a zero
    /// Thickness, the two offsets to 0.0 and CornerRadius to zero, while Content and ShadowEffect
    /// default to null.
    /// </summary>
    public static readonly DependencyProperty PaddingProperty =
        DependencyProperty.RegisterAttached("Padding", typeof(Thickness), typeof(AttachablePopup));

    public static Thickness GetPadding(DependencyObject obj) => (Thickness)obj.GetValue(PaddingProperty);

    public static void SetPadding(DependencyObject obj, Thickness value) => obj.SetValue(PaddingProperty, value);
    
    public static readonly DependencyProperty BorderThicknessProperty =
        DependencyProperty.RegisterAttached("BorderThickness", typeof(Thickness), typeof(AttachablePopup));

    public static Thickness GetBorderThickness(DependencyObject obj) => (Thickness)obj.GetValue(BorderThicknessProperty);

    public static void SetBorderThickness(DependencyObject obj, Thickness value) => obj.SetValue(BorderThicknessProperty, value);
    
    public static readonly DependencyProperty VerticalOffsetProperty =
        DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(AttachablePopup));

    public static double GetVerticalOffset(DependencyObject obj) => (double)obj.GetValue(VerticalOffsetProperty);

    public static void SetVerticalOffset(DependencyObject obj, double value) => obj.SetValue(VerticalOffsetProperty, value);
    
    public static readonly DependencyProperty HorizontalOffsetProperty =
        DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(AttachablePopup));

    public static double GetHorizontalOffset(DependencyObject obj) => (double)obj.GetValue(HorizontalOffsetProperty);

    public static void SetHorizontalOffset(DependencyObject obj, double value) => obj.SetValue(HorizontalOffsetProperty, value);
    
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(AttachablePopup));

    public static CornerRadius GetCornerRadius(DependencyObject obj) => (CornerRadius)obj.GetValue(CornerRadiusProperty);

    public static void SetCornerRadius(DependencyObject obj, CornerRadius value) => obj.SetValue(CornerRadiusProperty, value);
    
    /// <summary>
    /// Background and BorderBrush default to Brushes.Transparent, so an unset element gets no
    /// visible fill or border colour, while Foreground defaults to Brushes.Black.
    /// </summary>
    public static readonly DependencyProperty BackgroundProperty =
        DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(AttachablePopup), new PropertyMetadata(Brushes.Transparent));

    public static Brush GetBackground(DependencyObject obj) => (Brush)obj.GetValue(BackgroundProperty);

    public static void SetBackground(DependencyObject obj, Brush value) => obj.SetValue(BackgroundProperty, value);
    
    public static readonly DependencyProperty BorderBrushProperty =
        DependencyProperty.RegisterAttached("BorderBrush", typeof(Brush), typeof(AttachablePopup), new PropertyMetadata(Brushes.Transparent));

    public static Brush GetBorderBrush(DependencyObject obj) => (Brush)obj.GetValue(BorderBrushProperty);

    public static void SetBorderBrush(DependencyObject obj, Brush value) => obj.SetValue(BorderBrushProperty, value);
    
    public static readonly DependencyProperty ForegroundProperty =
        DependencyProperty.RegisterAttached("Foreground", typeof(Brush), typeof(AttachablePopup), new PropertyMetadata(Brushes.Black));

    public static Brush GetForeground(DependencyObject obj) => (Brush)obj.GetValue(ForegroundProperty);

    public static void SetForeground(DependencyObject obj, Brush value) => obj.SetValue(ForegroundProperty, value);
    
    /// <summary>
    /// Accepts any Effect, not only a shadow; an unset value is null.
    /// </summary>
    public static readonly DependencyProperty ShadowEffectProperty =
        DependencyProperty.RegisterAttached("ShadowEffect", typeof(Effect), typeof(AttachablePopup));

    public static Effect GetShadowEffect(DependencyObject obj) => (Effect)obj.GetValue(ShadowEffectProperty);

    public static void SetShadowEffect(DependencyObject obj, Effect value) => obj.SetValue(ShadowEffectProperty, value);

    #endregion
}
