/*
 * A window subclass whose code-behind only loads its markup-declared content on construction.
 */
using System.Windows.Controls;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Controls
{
    public partial class GroupFlyout : DraggableWhitespaceWindow
    {
        public GroupFlyout()
        {
            InitializeComponent();
        }
    }
}
