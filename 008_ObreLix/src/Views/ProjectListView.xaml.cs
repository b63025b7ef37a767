using System.Windows.Controls;

namespace ObreLix.Views
{
    /// <summary>
    /// Interaction logic for ProjectListView.xaml; MainWindow sets its DataContext and visibility.
    /// </summary>
    public partial class ProjectListView : UserControl
    {
        public ProjectListView()
        {
            InitializeComponent();
        }
    }
}
