using System.Windows.Controls;

namespace ObreLix.Views
{
    /// <summary>
    /// Interaction logic for ReviewPage.xaml: the test pages, navigation and sidebars of an open
    /// project; MainWindow sets its DataContext to the ReviewPageViewModel.
    /// </summary>
    public partial class ReviewPage : UserControl
    {
        public ReviewPage()
        {
            InitializeComponent();
        }
    }
}
