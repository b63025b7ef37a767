using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Dialog
{
  /// <summary>
  /// Interaction logic for RenameProjectDialog.xaml
  /// </summary>
  public partial class RenameProjectDialog : CenterChildWindow
  {
    /// <summary>
    /// Only loads the markup, which defines the window and nothing else.
    /// </summary>
    public RenameProjectDialog()
    {
      InitializeComponent();
    }
  }
}
