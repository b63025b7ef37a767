using System.Windows.Controls;

namespace ObreLix.Views.Controls
{
    /// <summary>
    /// Interaction logic for CommentSidebar.xaml: the comments of the open version (CommentSidebarViewModel).
    /// </summary>
    public partial class CommentSidebar : UserControl
    {
        public CommentSidebar()
        {
            InitializeComponent();
        }
    }
}
