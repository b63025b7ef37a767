/*
 * Code-behind for the workbook settings user control; it only loads the XAML-defined component
 * tree.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace CylaNix.UI.Settings.Components
{
    [ExcludeFromCodeCoverage]
    public partial class WorkbookSettingsView : UserControl
    {
        public WorkbookSettingsView()
        {
            InitializeComponent();
        }
    }
}
