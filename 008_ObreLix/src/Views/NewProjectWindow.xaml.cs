using ObreLix.Interfaces;
using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views
{
    /// <summary>
    /// Interaction logic for NewProjectWindow.xaml: picks the documents of a new project; the
    /// commands of NewProjectWindowViewModel close it through <see cref="IClosable"/>.
    /// </summary>
    public partial class NewProjectWindow : ChildWindow, IClosable
    {
        public NewProjectWindow()
        {
            InitializeComponent();
        }
    }
}
