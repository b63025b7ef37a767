using System.Windows.Controls;

namespace IxdeLia.WorkbookScanner.Views
{
    /// <summary>
    /// Interaction logic for WorkbooksGrid.xaml
    /// </summary>
    public partial class WorkbooksGrid : UserControl
    {
        /// <summary>
        /// Columns and the open button bind to the inherited data context, so no code is needed
        /// here.
        /// </summary>
        public WorkbooksGrid()
        {
            InitializeComponent();
        }
    }
}
