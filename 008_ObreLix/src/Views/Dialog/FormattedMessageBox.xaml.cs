using ObreLix.Interfaces;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Dialog
{
    /// <summary>
    /// Interaction logic for FormattedMessageBox.xaml: an information box over
    /// FormattedMessageBoxViewModel, closed by its button through <see cref="IClosable"/>.
    /// </summary>
    public partial class FormattedMessageBox : ChildWindow, IClosable
    {
        public FormattedMessageBox()
        {
            InitializeComponent();
        }
    }
}
