/*
 * Exposes three bool dependency properties for the viewer bar. Only ShowAutomationDropdownButton
 * has a change callback. That callback swaps the ApplyTickmarksButton style between a split-button
 * style and a plain button style, both looked up by key in the control's own Resources.
 */
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Linq;

namespace ObreLix.Views.Controls.DocumentViewer
{
    /// <summary>
    /// Interaction logic for DocumentViewerBar.xaml
    /// </summary>
    public partial class DocumentViewerBar : UserControl
    {
        /// <summary>
        /// These keys must match entries in this control's Resources. Ancestor elements and
        /// application resources are not searched.
        /// </summary>
        private const string ButtonStyleKey = "PrimaryButtonStyle";
        private const string SplitButtonStyleKey = "VerticallyExtendableBlueSplitButtonStyle";

        public static readonly DependencyProperty ShowPRIBEVIOApplyTickMarksProperty =
            DependencyProperty.Register(nameof(ShowPRIBEVIOApplyTickMarks), typeof(bool), typeof(DocumentViewerBar), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(DocumentViewerBar), new PropertyMetadata(default(bool)));

        /// <summary>
        /// The property is registered under the name ShowAutomationDropdownButton, which differs
        /// from this field's name. Bindings and XAML have to use the registered name.
        /// </summary>
        public static readonly DependencyProperty ShowAutomationButtonProperty =
            DependencyProperty.Register(nameof(ShowAutomationDropdownButton), typeof(bool), typeof(DocumentViewerBar), new PropertyMetadata(default(bool), OnShowAutomationButtonPropertyChanged));

        public bool ShowPRIBEVIOApplyTickMarks
        { 
            get => (bool) GetValue(ShowPRIBEVIOApplyTickMarksProperty);
            set => SetValue(ShowPRIBEVIOApplyTickMarksProperty, value);
        }

        public bool IsReadOnly
        { 
            get => (bool) GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool ShowAutomationDropdownButton
        {
            get => (bool) GetValue(ShowAutomationButtonProperty);
            set => SetValue(ShowAutomationButtonProperty, value);
        }

        private static void OnShowAutomationButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The default is false, so the callback first runs when the value becomes true. Until
            // then, the button's style comes from the XAML.
            if (!(d is DocumentViewerBar bar) || e.OldValue == e.NewValue || !(e.NewValue is bool showDropdown))
                return;

            // If the split style is missing while the value is true, the code falls through to the
            // plain style. If neither key exists, the current style is left unchanged.
            if (showDropdown && bar.Resources.Contains(SplitButtonStyleKey))
            {
                bar.ApplyTickmarksButton.Style = bar.Resources[SplitButtonStyleKey] as Style;
            }
            else if (bar.Resources.Contains(ButtonStyleKey))
            {
                bar.ApplyTickmarksButton.Style = bar.Resources[ButtonStyleKey] as Style;
            }
        }

        public DocumentViewerBar()
        {
            InitializeComponent();
        }
    }
}
