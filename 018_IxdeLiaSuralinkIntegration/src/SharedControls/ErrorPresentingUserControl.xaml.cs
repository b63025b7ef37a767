using System.Windows.Controls;

namespace IxdeLia.SuralinkIntegration.SharedControls;

/// <summary>
/// Interaction logic for ErrorPresentingUserControl.xaml
/// </summary>
public partial class ErrorPresentingUserControl : UserControl
{
    /// <summary>
    /// Shows a header, a read-only message and a Skip button in three stacked rows.
    /// </summary>
    public ErrorPresentingUserControl()
    {
        InitializeComponent();
    }
}
