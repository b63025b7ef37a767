/*
 * Code-behind for the login user control. When the control loads, it runs the login command of its
 * LoginViewModel data context, if one is set.
 */
using System.Windows;
using System.Windows.Controls;
using IxdeLia.SuralinkIntegration.ViewModels;

namespace IxdeLia.SuralinkIntegration.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LoginViewModel)?.LoginUserCommand.Execute(null);
        }
    }
}
