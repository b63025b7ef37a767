using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Dialog
{
    /// <summary>
    /// Interaction logic for ChangeProjectLocationDialog.xaml: asks for a new project folder when
    /// saving to the current one failed; the commands of ChangeProjectLocationDialogViewModel close it.
    /// </summary>
    public partial class ChangeProjectLocationDialog : ChildWindow
    {
        public ChangeProjectLocationDialog()
        {
            InitializeComponent();
        }
    }
}
