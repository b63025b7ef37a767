/*
 * Gates the main window's start page behind sign-in and licence state. When the start page is
 * requested, the user is sent to the shared login page, in either sign-in or blocked mode.
 * Otherwise the licence-driven switches for automation, metrics and storage location are applied,
 * the logout buttons are refreshed, and only then does the base start page open. The constructor
 * forwards every dependency to the base class and keeps only those this check needs.
 */
using QualeZo.Services;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using ObreLix.MainWindow.ViewModels;
using ObreLix.Models;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Models.Settings;
using ObreLix.Services;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using ObreLix.UMS.License;
using ObreLix.ViewModels;
using ObreLix.ViewModels.Controls.Navigation;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;

namespace ObreLix.UMS.ViewModels
{
    public class MainWindowWithLoginViewModel : MainWindowViewModel
    {
        /// <summary>
        /// Its properties are read on every OpenStartPage call rather than cached here.
        /// </summary>
        private readonly IUmsLicenseCheckService umsLicenseCheckService;
        private readonly ILogger logger;
        /// <summary>
        /// One shared login view model serves both the sign-in and the blocked case. Only the state
        /// flag set on it differs.
        /// </summary>
        private readonly LoginPageViewModel loginPageViewModel;
        /// <summary>
        /// The same instances are also passed to the base constructor. Keeping them here lets
        /// OpenStartPage refresh their logout buttons.
        /// </summary>
        private readonly ProjectListLogoutViewModel projectListLogoutViewModel;
        private readonly StartPageLogoutViewModel startPageLogoutViewModel;
        /// <summary>
        /// Also passed to the base. OpenStartPage sets UseDefaultRootPath on it from the licence
        /// before the start page opens.
        /// </summary>
        private readonly IFileStorageSettings storageSettings;

        public MainWindowWithLoginViewModel(
            IProjectService _projectService,
            IFSSMetricLogger _pribevioMetricLogger,
            ILogger _logger,
            IWindowService _windowService,
            IOcrProvider _ocrSettingsProvider,
            IVersionBuilderService _versionBuilderService,
            IUmsLicenseCheckService _licenceCheckService,
            IDocumentProcessingService _documentProcessingService,
            IFeatureManager _featureManager,
            ITickmarkStampService _tickmarkStampService,
            ISummaryDrawer _summaryDrawer,
            IObservableEventHandler _observableEventHandler,
            IOptions<GeneralSettings> _generalSettings,
            IMainWindowNavigation windowNavigation,
            ProjectListLogoutViewModel _projectListViewModel,
            StartPageLogoutViewModel _startPageViewModel,
            IFileHashProvider _fileHashProvider,
            LoginPageViewModel _loginPageViewModel,
            IReadingOrderService _readingOrderService,
            PageNavigation _pageNavigation,
            NavigationViewModel _navigationViewModel,
            IFileStorageSettings _storageSettings,
            IProjectLockService _projectLockService) : base(_projectService,
                                                        _pribevioMetricLogger,
                                                        _logger,
                                                        _windowService,
                                                        _ocrSettingsProvider,
                                                        _versionBuilderService,
                                                        _licenceCheckService,
                                                        _documentProcessingService,
                                                        _featureManager,
                                                        _tickmarkStampService,
                                                        _summaryDrawer,
                                                        _observableEventHandler,
                                                        _generalSettings,
                                                        windowNavigation,
                                                        _projectListViewModel,
                                                        _startPageViewModel,
                                                        _fileHashProvider,
                                                        _readingOrderService,
                                                        _pageNavigation,
                                                        _navigationViewModel,
                                                        _storageSettings,
                                                        _projectLockService)
        {
            umsLicenseCheckService = _licenceCheckService;
            loginPageViewModel = _loginPageViewModel;
            projectListLogoutViewModel = _projectListViewModel;
            startPageLogoutViewModel = _startPageViewModel;
            logger = _logger;
            storageSettings = _storageSettings;
        }

        protected override void OpenStartPage()
        {
            // Sign-in comes first. When sign-in is required and the licence is also invalid, only
            // the sign-in state is shown.
            if (umsLicenseCheckService.SignInRequired)
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "SignInRequired, navigating to login page"));
                loginPageViewModel.InSignInState = true;
                CurrentViewModel = loginPageViewModel;
            }
            else if (!umsLicenseCheckService.LicenseValid)
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "License is not valid, navigating to login page"));
                // Reached only when no sign-in is required but the licence check fails, so the
                // user is blocked rather than asked to sign in.
                loginPageViewModel.InBlockedState = true;
                CurrentViewModel = loginPageViewModel;
            }
            else
            {
                // The flag is only ever set to true here; these branches never reset it to false.
                // Automation and metrics follow the signed-in licence, not the one read at start-up.
                licenseIsValid = true;
                // These switches are read from the licence check each time the start page opens,
                // not once at construction.
                applyToDocumentAutomationEnabled = umsLicenseCheckService.AutomationEnabled;
                // Inverted: the metric logger is disabled exactly when metrics are not enabled.
                pribevioMetricLogger.Disabled = !umsLicenseCheckService.MetricsEnabled;
                // Both logout buttons are updated from the current sign-in state before the start
                // page shows them.
                projectListLogoutViewModel.Refresh();
                startPageLogoutViewModel.Refresh();
                // Files go to the default root path unless the licence allows configuring the file
                // location.
                storageSettings.UseDefaultRootPath = !umsLicenseCheckService.ConfigureFileLocationEnabled;
                // Called last, so the base start page opens only after all the settings above are
                // in place.
                base.OpenStartPage();
            }
        }
    }
}
