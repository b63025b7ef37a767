/*
 * A start page view model with a sign-out button. The button is shown only when the licence
 * service reports a signed-in user at the last Refresh. Its command signs out, then navigates back
 * to the start page.
 */
using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Services.Logging;
using ObreLix.UMS.License;
using ObreLix.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;

namespace ObreLix.UMS.ViewModels
{
    public class StartPageLogoutViewModel : StartPageViewModel
    {
        private readonly IUmsLicenseService umsLicenseService;
        private bool showLogoutButton;
        private IAsyncRelayCommand logoutCommand;

        public StartPageLogoutViewModel(IUmsLicenseService _licenseService, IMainWindowNavigation windowNavigation, IThumbnailService _thumbnailService, IProjectService _projectService, IZipService _zipService, IWindowService _windowService, ILogger _logger, IFileStorageSettings _storageSettings, IProjectLockService _projectLockService) : base(windowNavigation, _thumbnailService, _projectService, _zipService, _windowService, _logger, _storageSettings, _projectLockService)
        {
            umsLicenseService = _licenseService;
        }

        /// <summary>
        /// Sealed, so classes derived from this one cannot override the button's visibility again.
        /// </summary>
        public override sealed bool ShowLogoutButton
        {
            get { return showLogoutButton; }

            set { SetProperty(ref showLogoutButton, value); }
        }

        public override IAsyncRelayCommand LogoutCommand
        {
            get
            {
                // Built lazily on the first read, then the same command is returned until the
                // setter replaces it.
                if (logoutCommand == null)
                {
                    logoutCommand = new AsyncRelayCommand(Logout);
                }

                return logoutCommand;
            }

            set { logoutCommand = value; }
        }

        private async Task Logout()
        {
            // Keeps the view disabled until sign-out has finished and navigation to the start page
            // has been invoked.
            IsDisabled = true;
            await umsLicenseService.SignOut();

            windowNavigation.OnNavigationToStartPage.Invoke();
            IsDisabled = false;
        }

        public void Refresh()
        {
            // Called from MainWindowWithLoginViewModel.OpenStartPage in its valid-licence branch.
            ShowLogoutButton = umsLicenseService.IsSignedIn();
        }
    }
}
