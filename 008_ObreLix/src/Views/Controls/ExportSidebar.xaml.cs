using System.Windows.Controls;

namespace ObreLix.Views.Controls
{
    /// <summary>
    /// Interaction logic for ExportSidebar.xaml: the export options of the open version (ExportSidebarViewModel).
    /// </summary>
    public partial class ExportSidebar : UserControl
    {
        public ExportSidebar()
        {
            InitializeComponent();
        }
    }
}
