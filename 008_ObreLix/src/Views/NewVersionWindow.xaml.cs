using ObreLix.Resources.CustomComponents;

namespace ObreLix.Views
{
    /// <summary>
    /// Interaction logic for NewVersionWindow.xaml: picks the documents of a new version of the
    /// open project; NewVersionWindowViewModel closes it through the window service.
    /// </summary>
    public partial class NewVersionWindow : ChildWindow
    {
        public NewVersionWindow()
        {
            InitializeComponent();
        }
    }
}
