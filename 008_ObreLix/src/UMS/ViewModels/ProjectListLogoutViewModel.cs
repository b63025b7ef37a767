/*
 * A project list view model with a sign-out button. The button's visibility follows the licence
 * service's signed-in state, which MainWindowWithLoginViewModel refreshes before opening the start
 * page. Its command signs out, then returns to the start page.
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
    public class ProjectListLogoutViewModel : ProjectListViewModel
    {
        private readonly IUmsLicenseService umsLicenseService;
        /// <summary>
        /// Changes only through Refresh or the setter. Nothing else in this class recomputes it.
        /// </summary>
        private bool showLogoutButton;
        private IAsyncRelayCommand logoutCommand;

        public ProjectListLogoutViewModel(IUmsLicenseService _licenseService, IMainWindowNavigation windowNavigation,
            IThumbnailService _thumbnailService, IProjectService _projectService, IZipService _zipService,
            IWindowService _windowService, ILogger _logger, IFileStorageSettings _storageSettings,
            IProjectLockService _projectLockService) : base(windowNavigation,
                _thumbnailService, _projectService, _zipService, _windowService, _logger,
                _storageSettings, _projectLockService)
        {
            umsLicenseService = _licenseService;
        }

        public override bool ShowLogoutButton
        {
            get { return showLogoutButton; }

            set { SetProperty(ref showLogoutButton, value); }
        }

        public override IAsyncRelayCommand LogoutCommand
        {
            get
            {
                // Created on the first read and reused afterwards, unless the setter replaces it.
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
            // The view stays disabled for the whole sign-out and is re-enabled only after
            // navigation has been invoked.
            IsDisabled = true;
            await umsLicenseService.SignOut();

            // Invoked only once SignOut has completed.
            windowNavigation.OnNavigationToStartPage.Invoke();
            IsDisabled = false;
        }

        public void Refresh()
        {
            ShowLogoutButton = umsLicenseService.IsSignedIn();
        }
    }
}
