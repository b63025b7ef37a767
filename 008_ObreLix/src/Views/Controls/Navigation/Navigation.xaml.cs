using System.Windows.Controls;

namespace ObreLix.Views.Controls.Navigation
{
    /// <summary>
    /// Interaction logic for Navigation.xaml
    /// </summary>
    public partial class Navigation : UserControl
    {
        /// <summary>
        /// The buttons are declared in Navigation.xaml, and no click handlers are attached in this
        /// file.
        /// </summary>
        public Navigation()
        {
            InitializeComponent();
        }
    }
}
