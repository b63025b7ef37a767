using System.Windows.Controls;

namespace ObreLix.Views.Controls
{
    /// <summary>
    /// Interaction logic for VersionSidebar.xaml: the versions of the open project (VersionSidebarViewModel).
    /// </summary>
    public partial class VersionSidebar : UserControl
    {
        public VersionSidebar()
        {
            InitializeComponent();
        }
    }
}
