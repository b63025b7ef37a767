/*
 * Keeps the PageUp and PageDown elements' visibility tied to the PageNavigationVisible dependency
 * property, whose change callback copies each new value onto both elements.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace ObreLix.Views.Controls.DocumentViewer
{
    /// <summary>
    /// Interaction logic for CollapsibleDocumentViewerBar.xaml
    /// </summary>
    public partial class CollapsibleDocumentViewerBar : UserControl
    {
        /// <summary>
        /// The default of Visible does not raise the change callback, so until the property is
        /// first changed the two elements keep whatever visibility the XAML gives them.
        /// </summary>
        public static readonly DependencyProperty PageNavigationVisibleProperty = DependencyProperty.Register("PageNavigationVisible",
            typeof(Visibility), typeof(CollapsibleDocumentViewerBar), new PropertyMetadata(Visibility.Visible, OnIsVisiblePageNavigationChanged));

        public Visibility PageNavigationVisible
        {
            get { return (Visibility)GetValue(PageNavigationVisibleProperty); }
            set { SetValue(PageNavigationVisibleProperty, value); }
        }

        private static void OnIsVisiblePageNavigationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by every instance, so it works out which bar
            // changed from d and ignores values that are not a Visibility.
            if (!(d is CollapsibleDocumentViewerBar bar) || !(e.NewValue is Visibility visibility))
                return;

            bar.PageUp.Visibility = visibility;
            bar.PageDown.Visibility = visibility;
        }

        public CollapsibleDocumentViewerBar()
        {
            InitializeComponent();
        }
    }
}
