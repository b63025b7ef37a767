using System.Windows;
using System.Windows.Controls;

namespace ObreLix.Views.Controls
{
    /// <summary>
    /// Interaction logic for ReviewSidebar.xaml
    /// </summary>
    public partial class ReviewSidebar : UserControl
    {
        /// <summary>
        /// Sidebar whose content and bindings are defined in XAML.
        /// </summary>
        public ReviewSidebar()
        {
            InitializeComponent();
        }

    }
}
