/*
 * Code-behind for a user control whose only addition is a CheckBackground brush, forwarded to the
 * ItemsViewer element from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxdeLia.Wpf.CustomControls.ListBoxes
{
    /// <summary>
    /// Interaction logic for CheckBoxList.xaml
    /// </summary>
    public partial class CheckBoxList : UserControl
    {
        public static readonly DependencyProperty CheckBackgroundProperty = DependencyProperty.Register(nameof(CheckBackground),
            typeof(Brush), typeof(CheckBoxList), new PropertyMetadata(Brushes.Transparent, OnCheckBackgroundChanged));

        public CheckBoxList()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// WPF does not call this for the default value, so ItemsViewer keeps its XAML background
        /// until CheckBackground is set; a null value falls back to Transparent.
        /// </summary>
        private static void OnCheckBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is CheckBoxList checkBoxList))
            {
                return;
            }

            checkBoxList.ItemsViewer.Background = e.NewValue as Brush ?? Brushes.Transparent;
        }

        public Brush CheckBackground
        {
            get => (Brush)this.GetValue(CheckBackgroundProperty);
            set => this.SetValue(CheckBackgroundProperty, value);
        }
    }
}
