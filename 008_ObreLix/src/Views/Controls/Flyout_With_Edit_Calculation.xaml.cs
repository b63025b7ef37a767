/*
 * A window derived from DraggableWhitespaceWindow whose constructor only loads the markup-declared
 * content, so its behavior comes from XAML and the base class.
 */
using System.Windows.Controls;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Controls
{
    /// <summary>
    /// Interaction logic for FlyoutWithEditCalculation.xaml
    /// </summary>
    public partial class FlyoutWithEditCalculation : DraggableWhitespaceWindow
    {
        public FlyoutWithEditCalculation()
        {
            InitializeComponent();
        }
    }
}
