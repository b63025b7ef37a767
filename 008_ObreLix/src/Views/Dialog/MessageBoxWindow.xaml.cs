using ObreLix.Interfaces;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Dialog
{
    /// <summary>
    /// Interaction logic for MessageBoxWindow.xaml: the message box of ObreLix over
    /// MessageBoxWindowViewModel, which closes it through <see cref="IClosable"/>.
    /// </summary>
    public partial class MessageBoxWindow : ChildWindow, IClosable
    {
        public MessageBoxWindow()
        {
            InitializeComponent();
        }
    }
}
