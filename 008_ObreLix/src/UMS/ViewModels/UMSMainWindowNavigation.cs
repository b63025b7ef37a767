/*
 * Adds a login web view to the main window navigation, reusing one injected LoginWebViewViewModel
 * every time it is shown.
 */
using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using ObreLix.UMS.Views;
using ObreLix.ViewModels;

namespace ObreLix.UMS.ViewModels
{
    public class UmsMainWindowNavigation : MainWindowNavigation, IUmsMainWindowNavigation
    {
        private readonly LoginWebViewViewModel loginWebViewViewModel;
        /// <summary>
        /// Kept here as well as in the base class, so ShowLoginWebView can call Show directly.
        /// </summary>
        private readonly IWindowService windowService;

        public UmsMainWindowNavigation(
            IWindowService _windowService,
            NewProjectWindowViewModel _newProjectWindowViewModel,
            LoginWebViewViewModel _loginWebViewViewModel) : base(_windowService, _newProjectWindowViewModel)
        {
            loginWebViewViewModel = _loginWebViewViewModel;
            windowService = _windowService;
        }

        public void ShowLoginWebView()
        {
            // Close is invoked on the same view model as soon as Show returns.
            windowService.Show<UMS.Views.LoginWebView>(loginWebViewViewModel, true, false);
            loginWebViewViewModel.Close();
        }
    }
}
