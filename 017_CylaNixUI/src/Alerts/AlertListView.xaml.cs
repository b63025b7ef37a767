/*
 * Code-behind for the alert list view; the constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace CylaNix.UI.Alerts
{
    public partial class AlertListView : UserControl
    {
        public AlertListView()
        {
            InitializeComponent();
        }
    }
}
