using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows.Controls;

namespace ObreLix.UMS.Views
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : UserControl
    {
        /// <summary>
        /// The view holds no logic; state and commands come from the DataContext.
        /// </summary>
        public Login()
        {
            InitializeComponent();
        }
    }
}
