/*
 * A user control whose only code-side state is the Path string, empty by default. Path is a
 * dependency property so markup can bind to it, and the constructor loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxdeLia.Wpf.CustomControls.ImageView
{
    /// <summary>
    /// Interaction logic for ImageView.xaml
    /// </summary>
    public partial class ImageView : UserControl
    {
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(nameof(Path), typeof(string), typeof(ImageView), new PropertyMetadata(""));

        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }

        public ImageView()
        {
            InitializeComponent();
        }
    }
}
