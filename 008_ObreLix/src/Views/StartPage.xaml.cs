using System.Windows.Controls;

namespace ObreLix.Views
{
    /// <summary>
    /// Interaction logic for StartPage.xaml; MainWindow sets its DataContext and visibility.
    /// </summary>
    public partial class StartPage : UserControl
    {
        public StartPage()
        {
            InitializeComponent();
        }
    }
}
