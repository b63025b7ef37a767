namespace IxdeLia.Wpf.CustomControls;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// Custom InputField.
/// </summary>
public class InputField : TextBox
{
    /// <summary>
    /// ClearCommandPadding.
    /// </summary>
    public static readonly DependencyProperty ClearCommandPaddingProperty = DependencyProperty.Register("ClearCommandPadding", typeof(Thickness), typeof(InputField));

    /// <summary>
    /// Clear Command.
    /// </summary>
    internal static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register("ClearCommand", typeof(ICommand), typeof(InputField), new PropertyMetadata(null));

    /// <summary>
    /// Bottom Border color.
    /// </summary>
    public static readonly DependencyProperty BottomBorderBrushProperty = DependencyProperty.Register("BottomBorderBrush", typeof(SolidColorBrush), typeof(InputField), new PropertyMetadata(null));

    /// <summary>
    /// Bottom border thickness.
    /// </summary>
    public static readonly DependencyProperty BottomBorderThicknessProperty = DependencyProperty.Register("BottomBorderThickness", typeof(Thickness), typeof(InputField), new PropertyMetadata(default(Thickness)));

    /// <summary>
    /// Corner radius.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(InputField), new PropertyMetadata(default(CornerRadius)));

    /// <summary>
    /// Icon button style.
    /// </summary>
    public static readonly DependencyProperty IconButtonStyleProperty = DependencyProperty.Register("IconButtonStyle", typeof(Style), typeof(InputField), new PropertyMetadata(null));
    
    /// <summary>
    /// Hint text.
    /// </summary>
    public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(string), typeof(InputField), new PropertyMetadata(null));
    
    /// <summary>
    /// Hint text foreground.
    /// </summary>
    public static readonly DependencyProperty HintTextForegroundProperty =
        DependencyProperty.Register("HintTextForeground", typeof(Brush), typeof(InputField));

    /// <summary>
    /// No clear button.
    /// </summary>
    public static readonly DependencyProperty NoClearButtonProperty = DependencyProperty.Register("NoClearButton", typeof(bool), typeof(InputField), new PropertyMetadata(false));

    /// <summary>
    /// Initializes static members of the <see cref="InputField"/> class.
    /// </summary>
    static InputField()
    {
        // Without this override the control uses the plain TextBox style and ignores the hint,
        // clear button and border properties.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(InputField), new FrameworkPropertyMetadata(typeof(InputField)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InputField"/> class.
    /// </summary>
    public InputField()
    {
        // Clears all text.
        ClearCommand = new RelayCommand(() =>
        {
            // Setting through TextProperty updates any bound text source before TextCleared is
            // raised, so handlers see the empty value.
            SetValue(TextProperty, "");
            TextCleared?.Invoke(this, EventArgs.Empty);
        });
    }
    
    /// <summary>
    /// Hint text foreground.
    /// </summary>
    public Brush HintTextForeground
    {
        get => (Brush)GetValue(HintTextForegroundProperty);
        set => SetValue(HintTextForegroundProperty, value);
    }
    
    /// <summary>
    /// Bottom border color.
    /// </summary>
    public SolidColorBrush BottomBorderBrush
    {
        get => (SolidColorBrush)GetValue(BottomBorderBrushProperty);
        set => SetValue(BottomBorderBrushProperty, value);
    }
    
    /// <summary>
    /// Clear command padding.
    /// </summary>
    public Thickness ClearCommandPadding
    {
        get => (Thickness)GetValue(ClearCommandPaddingProperty);
        set => SetValue(ClearCommandPaddingProperty, value);
    }
    
    /// <summary>
    /// Bottom border thickness.
    /// </summary>
    public Thickness BottomBorderThickness
    {
        get => (Thickness)GetValue(BottomBorderThicknessProperty);
        set => SetValue(BottomBorderThicknessProperty, value);
    }
    
    /// <summary>
    /// Clear command.
    /// </summary>
    public ICommand ClearCommand
    {
        get => (ICommand)GetValue(ClearCommandProperty);
        set => SetValue(ClearCommandProperty, value);
    }
    
    /// <summary>
    /// Corner radius.
    /// </summary>
    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
    
    /// <summary>
    /// Clear button style.
    /// </summary>
    public Style IconButtonStyle
    {
        get => (Style)GetValue(IconButtonStyleProperty);
        set => SetValue(IconButtonStyleProperty, value);
    }
    
    /// <summary>
    /// Hint text.
    /// </summary>
    public string HintText
    {
        get => (string)GetValue(HintTextProperty);
        set => SetValue(HintTextProperty, value);
    }
    
    /// <summary>
    /// Clear button in the ui.
    /// </summary>
    public bool NoClearButton
    {
        get => (bool)GetValue(NoClearButtonProperty);
        set => SetValue(NoClearButtonProperty, value);
    }
    
    /// <summary>
    /// Clear command event.
    /// </summary>
    public event EventHandler? TextCleared;
}
