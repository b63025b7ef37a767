/*
 * A window derived from CenterChildWindow whose constructor only loads its markup-declared
 * content; its behavior comes from XAML and the base class.
 */
using ObreLix.Resources.CustomComponents;
using System.Windows.Controls.Primitives;

namespace ObreLix.Views.Controls
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : CenterChildWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
