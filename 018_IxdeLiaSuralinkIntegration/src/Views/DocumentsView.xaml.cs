/*
 * Code-behind for the documents user control, which only loads its XAML.
 */
using System.Windows.Controls;

namespace IxdeLia.SuralinkIntegration.Views
{
    public partial class DocumentsView : UserControl
    {
        public DocumentsView()
        {
            InitializeComponent();
        }
    }
}
