/*
 * Decides which page the main window shows by setting CurrentViewModel to the project list, the
 * start page or a review page. It registers itself with the navigation service for start-page,
 * created-project and existing-project requests. An existing project is loaded on a pool thread
 * behind a cancellable loading box, and the UI is then switched on the dispatcher thread. Each
 * review page gets a GoToStartPage command that saves and closes the project, asks for a new
 * location when saving fails and tears the page down. License flags are read once in the
 * constructor and gate interactions and automation.
 */
#region Using Directives

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QualeZo.Models;
using QualeZo.Services;
using QualeZo.Utils;
using ObreLix.Events;
using ObreLix.Models.Exceptions;
using ObreLix.Interfaces;
using ObreLix.MainWindow.Services;
using ObreLix.Models;
using ObreLix.Models.Drawing;
using ObreLix.Models.Settings;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Interfaces;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using ObreLix.ViewModels;
using ObreLix.ViewModels.Controls.Navigation;
using ObreLix.ViewModels.Dialog;
using ObreLix.ViewModels.TestPages;
using ObreLix.Views.Dialog;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
#endregion

namespace ObreLix.MainWindow.ViewModels
{
    #region

    public class MainWindowViewModel : ObservableObject

    {
        private readonly IWindowService windowService;
        private readonly IProjectService projectService;
        private readonly ILogger logger;
        private readonly ILicenseCheckService licenseCheckService;
        private readonly IDocumentProcessingService documentProcessingService;
        private readonly IFeatureManager featureManager;
        private readonly IFileHashProvider fileHashProvider;
        private readonly IVersionBuilderService versionBuilderService;
        private readonly IOcrProvider ocrSettingsProvider;
        private readonly IReadingOrderService readingOrderService;
        protected readonly IFSSMetricLogger pribevioMetricLogger;
        private readonly ITickmarkStampService tickmarkStampService;
        private readonly ISummaryDrawer summaryDrawer;
        private readonly IObservableEventHandler observableEventHandler;
        private readonly IFileStorageSettings storageSettings;
        private readonly IProjectLockService projectLockService;
        private readonly PageNavigation pageNavigation;
        private readonly NavigationViewModel navigationViewModel;
        private readonly GeneralSettings generalSettings;

        /// <summary>
        /// Read from the license in InitializeSettings and passed to each review page that
        /// SetReviewPage builds. The lazy property getter passes false instead.
        /// </summary>
        protected bool applyToDocumentAutomationEnabled;

        /// <summary>
        /// Read once at construction. OpenStartPage uses it to enable or disable interactions on
        /// whichever page it shows.
        /// </summary>
        protected bool licenseIsValid;

        private ObservableObject currentViewModel;
        private string windowTitle;
        private readonly ProjectListViewModel projectListViewModel;
        private readonly StartPageViewModel startPageViewModel;
        private ReviewPageViewModel reviewPageViewModel;
         public ObservableObject CurrentViewModel
         {
             get => currentViewModel;
             set=> SetProperty(ref currentViewModel, value);
         }

         public string WindowTitle
         {
             get => windowTitle;
             set=> SetProperty(ref windowTitle, value);
         }
         #endregion

         #region Constructor

         public MainWindowViewModel(IProjectService _projectService,
            IFSSMetricLogger _pribevioMetricLogger,
            ILogger _logger,
            IWindowService _windowService,
            IOcrProvider _ocrSettingsProvider,
            IVersionBuilderService _versionBuilderService,
            ILicenseCheckService _licenceCheckService,
            IDocumentProcessingService _documentProcessingService,
            IFeatureManager _featureManager,
            ITickmarkStampService _tickmarkStampService,
            ISummaryDrawer _summaryDrawer,
            IObservableEventHandler _observableEventHandler,
            IOptions<GeneralSettings> _generalSettings,
            IMainWindowNavigation windowNavigation,
            ProjectListViewModel _projectListViewModel,
            StartPageViewModel _startPageViewModel,
            IFileHashProvider _fileHashProvider,
            IReadingOrderService _readingOrderService,
            PageNavigation _pageNavigation,
            NavigationViewModel _navigationViewModel,
            IFileStorageSettings _storageSettings,
            IProjectLockService _projectLockService)
        {
            logger = _logger;
            pribevioMetricLogger = _pribevioMetricLogger;
            projectService = _projectService;
            windowService = _windowService;
            ocrSettingsProvider = _ocrSettingsProvider;
            licenseCheckService = _licenceCheckService;
            versionBuilderService = _versionBuilderService;
            storageSettings = _storageSettings;
            documentProcessingService = _documentProcessingService;
            featureManager = _featureManager;
            tickmarkStampService = _tickmarkStampService;
            projectLockService = _projectLockService;
            summaryDrawer = _summaryDrawer;
            generalSettings = _generalSettings.Value;

            // This must follow the assignments of licenseCheckService and pribevioMetricLogger
            // above, because InitializeSettings reads both.
            InitializeSettings();

            observableEventHandler = _observableEventHandler;
            projectListViewModel = _projectListViewModel;
            startPageViewModel = _startPageViewModel;

            windowNavigation.OnNavigationToStartPage = OpenStartPage;
            // Binding the method group to an Action picks the parameterless SetReviewPage
            // overload, so a newly created project opens without the index rebuild.
            windowNavigation.OnNavigationToCreatedProject = SetReviewPage;
            windowNavigation.OnNavigationToExistingProject = StartExistingProject;

            fileHashProvider = _fileHashProvider;
            readingOrderService = _readingOrderService;
            pageNavigation = _pageNavigation;
            navigationViewModel = _navigationViewModel;

            WindowTitle = string.Format(Properties.Resources.Window_Title, App.AppVersion);
        }

       
        /// <summary>
        /// The project list is shown only when at least one project exists and the default root
        /// path is in use. Otherwise the start page is shown. For example, with zero projects, or
        /// with projects stored under a custom root, the start page appears.
        /// </summary>
        protected virtual void OpenStartPage()
        {
            var projects = projectService.GetAllProjectsMetadata();

            if (projects.Any() && storageSettings.UseDefaultRootPath)
            {
                projectListViewModel.SetProjectList(projects);
                if (licenseIsValid)
                {
                    projectListViewModel.EnableInteractions();
                }
                else
                {
                    projectListViewModel.DisableInteractions();
                }

                CurrentViewModel = projectListViewModel;
            }
            else
            {
                if (licenseIsValid)
                {
                    startPageViewModel.EnableInteractions();
                }
                else
                {
                    startPageViewModel.DisableInteractions();
                }

                CurrentViewModel = startPageViewModel;
            }
        }

        /// <summary>
        /// While the field is null, reading this property builds and stores a review page with no
        /// version service, no document storage and automation off, so the getter never yields
        /// null.
        /// </summary>
        public ReviewPageViewModel ReviewPageViewModel
        {
            get => reviewPageViewModel ?? (reviewPageViewModel = new ReviewPageViewModel(
                windowService,
                null,
                null,
                false,
                pribevioMetricLogger,
                logger,
                versionBuilderService,
                projectService,
                ocrSettingsProvider,
                documentProcessingService,
                featureManager,
                tickmarkStampService,
                summaryDrawer,
                observableEventHandler,
                generalSettings,
                fileHashProvider,
                readingOrderService,
                pageNavigation,
                navigationViewModel));
            set => SetProperty(ref reviewPageViewModel, value);
        }

        #endregion
        #region Commands

        /// <summary>
        /// The load runs on a pool thread and blocks on LoadProjectAsync through Result. The token
        /// passed to Task.Run only stops a task that has not started yet. After that, cancellation
        /// is seen only through the IsCancellationRequested checks. The loading box is shown after
        /// the task has been queued.
        /// </summary>
        public void StartExistingProject(string projectId, bool parentlessModal)
        {
            var loadingBoxVm = new LoadingBoxWindowViewModel(Properties.Resources.Loading_Project_Message, true, windowService);
            var cancellationTokenSource = new CancellationTokenSource();

            // Cancelling from the loading box sets the token and re-enables the project list right
            // away, before the background load has finished.
            loadingBoxVm.CancelAction = () =>
            {
                cancellationTokenSource.Cancel();
                projectListViewModel.EnableInteractions();
            };

            // This is written on the pool thread and read in the dispatcher callback. It stays
            // false when the load throws, which sends the user back to the start page.
            bool isExisting = false;

            var _ = Task.Run(() =>
            {
                try
                {
                    isExisting = projectService.LoadProjectAsync(projectId).Result;
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        loadingBoxVm.IsCancellable = false;
                    }
                    else
                    {
                        // The load finished after the user had cancelled, so the project just
                        // loaded is unlocked by name. The dispatcher step below then returns to
                        // the start page.
                        projectLockService.UnlockProject(projectService.GetCurrentProject().Name);
                    }
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $StartExistingProject action.", null));

                }
                catch (Exception e)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $StartExistingProject", e));
                }
                finally
                {
                    // This runs whether the load succeeded, failed or was cancelled. Invoke at
                    // Send priority runs the UI changes on the dispatcher thread and blocks the
                    // pool thread until they finish. The token source is disposed there, after its
                    // last check.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        windowService?.Close(loadingBoxVm);
                        if (isExisting && !cancellationTokenSource.IsCancellationRequested)
                        {
                            // This overload rebuilds the missing amount indexes from the review
                            // items before building the page. The project is locked only after the
                            // page is set.
                            SetReviewPage(projectService);
                            projectLockService.LockProject(projectService.GetCurrentProject().Name);
                        }
                        else
                        {
                            OpenStartPage();
                        }
                        cancellationTokenSource.Dispose();
                    }, DispatcherPriority.Send);
                }
            }, cancellationTokenSource.Token);

            windowService?.Show<LoadingBoxWindow>(loadingBoxVm, true, parentlessModal);
        }

        /// <summary>
        /// Used for a newly created project. It skips index recreation and takes the version
        /// service and storage from the current project service.
        /// </summary>
        public void SetReviewPage()
        {
            SetReviewPage(projectService.VersionService, projectService.DocumentStorage);
        }

        private void SetReviewPage(IProjectService projectService)
        {
            TryRecreateMissingIndexedLocationsFromReviewItem(projectService);

            SetReviewPage(projectService.VersionService, projectService.DocumentStorage);
        }

        /// <summary>
        /// Disposes the previous review page before replacing it, installs a GoToStartPage command
        /// that closes over this documentStorage, and makes the new page current.
        /// </summary>
        public void SetReviewPage(IVersionService versionService, IDocumentStorage documentStorage)
        {
            ReviewPageViewModel?.Dispose();
            ReviewPageViewModel = new ReviewPageViewModel(
                 windowService,
                 versionService,
                 documentStorage,
                 applyToDocumentAutomationEnabled,
                 pribevioMetricLogger,
                 logger,
                 versionBuilderService,
                 projectService,
                 ocrSettingsProvider,
                 documentProcessingService,
                 featureManager,
                 tickmarkStampService,
                 summaryDrawer,
                 observableEventHandler,
                 generalSettings,
                 fileHashProvider,
                 readingOrderService,
                 pageNavigation,
                 navigationViewModel);

            // Save failures decide whether navigation continues. A location failure prompts the
            // user and stays on the review page only when the prompt asks for an early return. Any
            // other exception shows the saving-failed message and stays.
            ReviewPageViewModel.NavigationViewModel.GoToStartPage = new RelayCommand(async () =>
            {
                try
                {
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $GoToStartPage action. Starting saving project.", null));
                    await projectService.SaveAndCloseActiveProject();
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $GoToStartPage action. Initializing Start Page.", null));
                }
                catch (FailedSavingToLocationException e)
                {
                    logger.Log(new LogEntry(LoggingEventType.Error, e.Message, null));

                    var earlyReturn = await PromptUserChangeProjectLocation();
                    if (earlyReturn)
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    logger.Log(new LogEntry(LoggingEventType.Error, "Error in SetReviewPage while saving: " + e.Message, null));
                    windowService.ShowMessageDialog(Properties.Resources.ProgressWindow_SavingFailed);
                    return;
                }

                // Any other save error keeps the project open on the review page.
                projectService.ClearCurrentProject();
                // This is the storage captured when the page was built, re-initialised after the
                // current project is cleared.
                documentStorage.Init();
                try
                {
                    // A failure while reloading the project list is only logged, and navigation to
                    // the start page still goes on.
                    await projectService.ReloadProjectsAsync();
                }
                catch (Exception e)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $GoToStartPage", e));
                }
                // The calculator is toggled off through the page's own command before all windows
                // are closed below.
                if (windowService.CalculatorIsOpen)
                {
                    ReviewPageViewModel.NavigationViewModel.ToggleCalculator.Execute(null);
                }

                ReviewPageViewModel?.VersionComparisonViewModel?.RequestDocumentComparisonCancellation();
                windowService.CloseAllWindows();
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $GoToStartPage action.", null));
                ReviewPageViewModel?.Dispose();
                // The page is disposed and dropped before a forced collection, and only then is
                // the start page chosen and shown.
                ReviewPageViewModel = null;
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $GoToStartPage action. Garbage collector will run now.", null));
                GC.Collect();
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $GoToStartPage action done.", null));
                OpenStartPage();
            });

            CurrentViewModel = ReviewPageViewModel;
        }

        /// <summary>
        /// With the default root path, the project is saved and closed without a catch, so any save
        /// exception reaches the caller. With a custom root, nothing happens when no project is
        /// open. A location failure leads to the change-location prompt, and other exceptions still
        /// propagate.
        /// </summary>
        public async Task CloseWindow()
        {
            if (storageSettings.UseDefaultRootPath)
            {
                await projectService.SaveAndCloseActiveProject();
                return;
            }

            if (projectService.GetCurrentProject() is null)
            {
                return;
            }

            try
            {
                await projectService.SaveAndCloseActiveProject();
            }
            catch (FailedSavingToLocationException e)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, e.Message, null));

                var earlyReturn = await PromptUserChangeProjectLocation();
                if (earlyReturn)
                {
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// The license flags are read here once. Metrics are disabled when the license does not
        /// allow them, and this is set before the opened metric is logged. A failure to log that
        /// metric is recorded but does not stop construction.
        /// </summary>
        private void InitializeSettings()
        {
            applyToDocumentAutomationEnabled = licenseCheckService.AutomationEnabled;
            pribevioMetricLogger.Disabled = !licenseCheckService.MetricsEnabled;
            licenseIsValid = licenseCheckService.LicenseValid;

            try
            {
                pribevioMetricLogger?.LogPRIBEVIOOpened();
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Can't log PRIBEVIO Opened metric", e));
            }
        }

        /// <summary>
        /// Re-adds amount index entries for every review item of the active version. The item's own
        /// target always goes into the current-year no-partials index. Its context items go into
        /// the prior-year index when the item is a prior-year consistency item, and into the
        /// current-year index otherwise.
        /// </summary>
        private void TryRecreateMissingIndexedLocationsFromReviewItem(IProjectService projectService)
        {
            var version = projectService.VersionService.GetActiveVersion();

            var currentYearIndex = version.CurrentYearDocument.Indexes.AmountIndex.NoPartialsIndex;
            var previousYearIndex = version.PreviousYearDocument?.Indexes.AmountIndex.NoPartialsIndex;

            var reviewItems = version.MathematicalAccuracyReviewItems
                .Union(version.InternalConsistencyReviewItems);

            // Prior-year consistency items are included only when a previous-year document exists,
            // so previousYearIndex is never chosen for them while it is null.
            if (version.PreviousYearDocument != null)
            {
                reviewItems = reviewItems.Union(version.PriorYearConsistencyReviewItems);
            }

            foreach (var reviewItem in reviewItems)
            {
                bool isPriorYear = reviewItem.Type == ReviewType.PreviousYearConsistency;
                var indexedLocation = new IxdeLia.Index.Processor.Models.IndexedLocation(
                    version.CurrentYearDocument,
                    reviewItem.PageNumber,
                    reviewItem.TargetLocation.Left,
                    reviewItem.TargetLocation.Top,
                    reviewItem.TargetLocation.Width,
                    reviewItem.TargetLocation.Height,
                    IxdeLia.Index.Processor.Models.IndexType.Amount);

                IndexUtils.AddIndexToIndexes(reviewItem.Amount, indexedLocation, currentYearIndex);

                foreach (ReviewContextItem contextItem in reviewItem.ContextItems)
                {
                    var contextIndexedLocation = new IxdeLia.Index.Processor.Models.IndexedLocation(
                       isPriorYear ? version.PreviousYearDocument : version.CurrentYearDocument,
                       contextItem.PageNumber,
                       contextItem.TargetLocation.Left,
                       contextItem.TargetLocation.Top,
                       contextItem.TargetLocation.Width,
                       contextItem.TargetLocation.Height,
                       IxdeLia.Index.Processor.Models.IndexType.Amount);

                    IndexUtils.AddIndexToIndexes(contextItem.Amount, contextIndexedLocation,
                        isPriorYear ? previousYearIndex : currentYearIndex);
                }
            }
        }

        /// <summary>
        /// <return>returns true if the caller should return early.</return> 
        /// </summary>
        private async Task<bool> PromptUserChangeProjectLocation()
        {
            // Retrying starts on only when a custom root path is in use. With the default root,
            // any dialog result other than NoLocationSet ends the loop after one dialog, unless a
            // ChangeLocation save fails.
            bool retry = !storageSettings.UseDefaultRootPath;

            do
            {
                var vm = new ChangeProjectLocationDialogViewModel(windowService, storageSettings);
                var ret = windowService.ShowChangeProjectLocation(vm);

                // ForceQuit ends the loop and returns false, so the caller carries on closing the
                // project unsaved.
                if (ret == ChangeProjectLocationResult.ForceQuit)
                {
                    break;
                }

                if (ret == ChangeProjectLocationResult.NoLocationSet)
                {
                    return true;
                }

                // A successful save to the new location returns false. A
                // FailedSavingToLocationException sets retry, and the dialog is shown again. For
                // example, two failed saves followed by a success show the dialog three times.
                if (ret == ChangeProjectLocationResult.ChangeLocation)
                {
                    try
                    {
                        await projectService.SaveProjectFilesToDiskAsync();
                        retry = false;
                    }
                    catch (FailedSavingToLocationException)
                    {
                        retry = true;
                    }
                }
            } while (retry);

            return false;
        }
    }
}
