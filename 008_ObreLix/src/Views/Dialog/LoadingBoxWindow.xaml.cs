using ObreLix.Interfaces;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views.Dialog
{
    /// <summary>
    /// Interaction logic for LoadingBoxWindow.xaml: a busy box over LoadingBoxWindowViewModel,
    /// with a cancel button when the work can be cancelled.
    /// </summary>
    public partial class LoadingBoxWindow : ChildWindow, IClosable
    {
        public LoadingBoxWindow()
        {
            InitializeComponent();
        }
    }
}
