/*
 * Code-behind for the engagements user control, which only loads its XAML.
 */
using System.Windows.Controls;

namespace IxdeLia.SuralinkIntegration.Views
{
    public partial class EngagementsView : UserControl
    {
        public EngagementsView()
        {
            InitializeComponent();
        }
    }
}
