/*
 * A sidebar control whose code-behind only loads its markup-declared content on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreLix.Views.Controls
{
    /// <summary>
    /// Interaction logic for VersionCompareSidebar.xaml
    /// </summary>
    public partial class VersionCompareSidebar : UserControl
    {
        public VersionCompareSidebar()
        {
            InitializeComponent();
        }
    }
}
