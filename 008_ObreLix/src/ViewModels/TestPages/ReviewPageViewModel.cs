using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Threading.Tasks;
using QualeZo.Models;
using QualeZo.Resources;
using QualeZo.Services;
using ObreLix.Drawing;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing;
using ObreLix.Services.Export;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Validation;
using ObreLix.Services.Logging;
using ObreLix.ViewModels.Dialog;
using ObreLix.Views.Dialog;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.OCR;
using Microsoft.FeatureManagement;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.Models.Drawing.Pages.MA;
using ObreLix.Models.Drawing.Pages.IC;
using ObreLix.Models.Drawing.Pages.PY;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Pages.VC;
using ObreLix.Models.Settings;
using ObreLix.ViewModels.Controls;
using ObreLix.ViewModels.Controls.Navigation;
using ObreLix.Models;
using ObreLix.Properties;
using ObreLix.Services;
using ObreLix.Services.DocumentComparison;
using ObreLix.Services.StatementPageProviders;
using ObreLix.Views;
using GalmeRo.Drawings;

namespace ObreLix.ViewModels.TestPages
{
    /// <summary>
    /// Implements IObserver&lt;EventType&gt; so the shared observable event handler can push
    /// edit-calculation events to it, and IDisposable so that subscription and the mathematical
    /// accuracy page can be released.
    /// </summary>
    public class ReviewPageViewModel : ObservableObject, IObserver<EventType>, IDisposable
    {
        /// <summary>
        /// Remembers the last event received by OnNext, because OnCompleted carries no value and
        /// needs it to find the matching completion action; OnCompleted resets it to
        /// EventType.None.
        /// </summary>
        private EventType _currentEvent;
        /// <summary>
        /// Set once the guarded part of Dispose has run, so the unsubscribe and the page disposal
        /// happen at most once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Backing field for CurrentTestPageViewModel; writing it directly skips the change
        /// notification that the property raises through SetProperty.
        /// </summary>
        public ObservableObject currentTestPageViewModel;
        private bool _editCalculationEnabled;
        private ICommand _saveEditCalculationCommand;
        private ICommand _cancelEditCalculationCommand;
        /// <summary>
        /// Backing fields of the four page properties. The rotate methods, TryOpenCalculator and
        /// the findings counter read these fields directly instead of going through the properties.
        /// </summary>
        private MathematicalAccuracyPageViewModel mathematicalAccuracyPageViewModel;
        private InternalConsistencyPageViewModel internalConsistencyPageViewModel;
        private PriorYearConsistencyViewModel priorYearConsistencyViewModel;
        private VersionComparisonViewModel versionComparisonViewModel;
        /// <summary>
        /// The Show* methods leave at most one of these three panel flags true, while
        /// sidebarVisible controls the container separately, so hiding the sidebar keeps the last
        /// chosen panel flagged.
        /// </summary>
        private bool versionsSidebarVisible;
        private bool exportSidebarVisible;
        private bool commentsSidebarVisible;
        private string sidebarTitle;
        private bool sidebarVisible;
        private NavigationViewModel navigationViewModel;
        private bool isCurrentPage = false;

        private readonly IReadingOrderService readingOrderService;
        private readonly IVersionService versionService;
        private readonly IDocumentStorage documentStorage;
        private readonly IDocumentInputValidator documentInputValidator;
        private readonly IOcrService ocrService;
        private readonly IOcrProvider ocrSettingsProvider;
        private readonly IVersionBuilderService versionBuilderService;
        private readonly IProjectService projectService;
        private readonly IDocumentProcessingService documentProcessingService;
        private readonly IFeatureManager featureManager;
        private readonly ITickmarkStampService tickmarkStampService;
        private readonly IObservableEventHandler observableEventHandler;
        /// <summary>
        /// Not readonly because they are assigned through the private properties below, whose
        /// setters also wire the services' callbacks to this view model.
        /// </summary>
        private IMaStatementPageService maStatementPageService;
        private IIcStatementPageService icStatementPageService;
        private IPyStatementPageService pyStatementPageService;
        private IVcStatementPageProvider vcStatementPageProvider;
        /// <summary>
        /// Kept in a field so OnNewVersionAdded can close the window that the new-version command
        /// opened.
        /// </summary>
        private NewVersionWindowViewModel _newVersionWindowViewModel;
        private readonly IWindowService windowService;
        private readonly ILogger logger;
        private readonly IFileHashProvider fileHashProvider;
        private readonly GeneralSettings generalSettings;

        /// <summary>
        /// Version last recorded by ActivateVersion; it lets a repeated activation of an equal
        /// version return at once, and it is re-read from the version service after every attempt,
        /// including a failed one.
        /// </summary>
        private PRIBEVIOVersion activeVersion;

        /// <summary>
        /// Both constructors assign the services through these properties rather than the fields,
        /// because the setter is what hooks the service's added, removed, updated and
        /// suggestion-applied callbacks to this view model.
        /// </summary>
        private IMaStatementPageService MaStatementPageService
        {
            get => maStatementPageService;
            set
            {
                maStatementPageService = value;
                InitializeReviewItemChangeSubscriber(maStatementPageService);
            }
        }

        private IIcStatementPageService IcStatementPageService
        {
            get => icStatementPageService;
            set
            {
                icStatementPageService = value;
                InitializeReviewItemChangeSubscriber(icStatementPageService);
            }
        }

        private IPyStatementPageService PyStatementPageService
        {
            get => pyStatementPageService;
            set
            {
                pyStatementPageService = value;
                InitializeReviewItemChangeSubscriber(pyStatementPageService);
            }
        }

        /// <summary>
        /// The comparison provider is wired with the VC-specific subscriber callbacks, which route
        /// its changes back to the other three pages instead of towards version comparison.
        /// </summary>
        private IVcStatementPageProvider VcStatementPageProvider
        {
            get => vcStatementPageProvider;
            set
            {
                vcStatementPageProvider = value;
                InitializeVcReviewItemChangeSubscriber(vcStatementPageProvider);
            }
        }

        #region Constructors

        /// <summary>
        /// Builds its own Ma, Ic and Py statement page services, the VC provider, the comparison
        /// service and the PDF export chain from one shared drawable items factory. Services must
        /// exist before the page view models, because each page receives its service in its
        /// constructor.
        /// </summary>
        public ReviewPageViewModel(IWindowService _windowService,
            IVersionService _versionService,
            IDocumentStorage _documentStorage,
            bool _applyToDocumentAutomationEnabled,
            IFSSMetricLogger _pribevioMetricLogger,
            ILogger _logger,
            IVersionBuilderService _versionBuilderService,
            IProjectService _projectService,
            IOcrProvider _ocrSettingsProvider,
            IDocumentProcessingService _documentProcessingService,
            IFeatureManager _featureManager,
            ITickmarkStampService _tickmarkStampService,
            ISummaryDrawer _summaryDrawer,
            IObservableEventHandler _observableEventHandler,
            GeneralSettings _generalSettings,
            IFileHashProvider _fileHashProvider,
            IReadingOrderService _readingOrderService,
            PageNavigation _pageNavigation,
            NavigationViewModel _navigationViewModel,
            DrawableItemsFactory _drawableItemsFactory = null)
        {
            projectService = _projectService;
            versionBuilderService = _versionBuilderService;
            logger = _logger;
            windowService = _windowService;
            versionService = _versionService;
            documentStorage = _documentStorage;
            ocrSettingsProvider = _ocrSettingsProvider;
            documentProcessingService = _documentProcessingService;
            featureManager = _featureManager;
            documentInputValidator = new DocumentInputValidator();
            tickmarkStampService = _tickmarkStampService;
            observableEventHandler = _observableEventHandler;
            generalSettings = _generalSettings;
            fileHashProvider = _fileHashProvider;
            readingOrderService = _readingOrderService;

            // All pages, services and the PDF export share this one factory; when none is passed,
            // a DrawableItemsFactory with the default style provider is created.
            var drawableItemsFactory = _drawableItemsFactory ?? new DrawableItemsFactory(tickmarkStampService, new DefaultStyleProvider());

            // Each service gets its own page factory but the same drawable items factory and
            // tickmark stamp service; assigning through the properties wires the review-item
            // callbacks immediately.
            MaStatementPageService = new MaStatementPageService(new MaStatementPageFactory(drawableItemsFactory), tickmarkStampService);
            IcStatementPageService = new IcStatementPageService(new IcStatementPageFactory(drawableItemsFactory), tickmarkStampService);
            PyStatementPageService = new PyStatementPageService(new PyStatementPageFactory(drawableItemsFactory), tickmarkStampService);
            VcStatementPageProvider = new VcStatementPageProvider(drawableItemsFactory, logger);
            // The navigation object must be stored before its callbacks are assigned and before
            // SelectMa is called further down.
            pageNavigation = _pageNavigation;

            // Plain assignment replaces any delegates set earlier on this PageNavigation, so only
            // this instance reacts to tab changes, calculator mode and sidebar requests.
            pageNavigation.OnMaPageDisplayed = OnMaPageSelected;
            pageNavigation.OnIcPageDisplayed = OnICPageSelected;
            pageNavigation.OnPyPageDisplayed = OnPyPageSelected;
            pageNavigation.OnVcPageDisplayed = OnVcPageSelected;
            pageNavigation.OnCalculatorMode = OnCalculatorMode;
            pageNavigation.OnShowCommentSidebar = ShowCommentsSidebar;
            pageNavigation.OnShowExportSidebar = ShowExportSidebar;
            pageNavigation.OnShowVersionSidebar = ShowVersionsSidebar;
            pageNavigation.OnCloseSidebar = HideSidebar;

            // Must be set before the page view models, because the
            // MathematicalAccuracyPageViewModel setter calls InitializeTestPageActionHandler,
            // which reads NavigationViewModel.ToggleCalculator.
            NavigationViewModel = _navigationViewModel;

            MathematicalAccuracyPageViewModel?.Dispose();
            // Only the mathematical accuracy page also receives the observable event handler and
            // the version service; each page assignment below runs InitializeTestPageActionHandler
            // through the property setter.
            MathematicalAccuracyPageViewModel = new MathematicalAccuracyPageViewModel(_windowService,
                tickmarkStampService,
                _applyToDocumentAutomationEnabled,
                MaStatementPageService,
                drawableItemsFactory,
                featureManager,
                _pribevioMetricLogger,
                logger,
                observableEventHandler,
                versionService);

            InternalConsistencyPageViewModel = new InternalConsistencyPageViewModel(_windowService,
                tickmarkStampService,
                _applyToDocumentAutomationEnabled,
                IcStatementPageService,
                drawableItemsFactory,
                featureManager,
                _pribevioMetricLogger,
                logger);

            PriorYearConsistencyViewModel = new PriorYearConsistencyViewModel(_windowService,
                tickmarkStampService,
                _applyToDocumentAutomationEnabled,
                PyStatementPageService,
                drawableItemsFactory,
                featureManager,
                _pribevioMetricLogger,
                logger);

            // Version comparison gets a fresh DocumentComparisonService built on the reading order
            // service, plus the VC provider, and no automation flag.
            VersionComparisonViewModel = new VersionComparisonViewModel(_windowService,
                tickmarkStampService,
                VcStatementPageProvider,
                new DocumentComparisonService(readingOrderService, logger),
                drawableItemsFactory,
                featureManager,
                logger,
                _pribevioMetricLogger);

            // Runs only after the navigation callbacks and all four page view models exist, so
            // anything SelectMa triggers can reach them.
            this.pageNavigation.SelectMa();

            SetupCommentSidebarViewModel(tickmarkStampService);

            // Without a version service no version sidebar view model is created, and
            // VersionSidebarViewModel stays null.
            if (versionService != null)
            {
                SetupVersionSidebarViewModel(_windowService);
            }

            // Called without a version, so the tab enablement is computed from the version
            // service's active version.
            SetupStatementViewerViewModel();

            // Chains a PDF drawer with a file coordinate converter, the shared drawable items
            // factory and the summary drawer into the export service that the export sidebar uses.
            PdfStatementExport pdfStatementExport = new PdfStatementExport(new PdfDrawer(new PdfFileCoordinateConverter()), drawableItemsFactory, _summaryDrawer);
            ExportSidebarViewModel = new ExportSidebarViewModel(_windowService,
                versionService,
                new ExportService(pdfStatementExport),
                logger,
                _pribevioMetricLogger);

            observableEventHandler.Subscribe(this);

            // Maps (event, phase) pairs to reactions. Only ExecuteEditCalculation has entries: it
            // turns edit mode on at OnNext and off at OnCompleted, and every other event is
            // ignored.
            eventTypeActions = new Dictionary<(EventType, EventSequence), Action>
            {
                { (EventType.ExecuteEditCalculation, EventSequence.OnNext), () => EditCalculationEnabled = true },
                { (EventType.ExecuteEditCalculation, EventSequence.OnCompleted), () => EditCalculationEnabled = false },
            };
        }

        /// <summary>
        /// Same wiring as the first constructor, but the Ma, Ic and Py services, the VC provider
        /// and the export service are passed in ready-made. It also takes an IOcrService and takes
        /// no summary drawer, general settings or file hash provider.
        /// </summary>
        public ReviewPageViewModel(
            IWindowService _windowService,
            IVersionService _versionService,
            IDocumentStorage _documentStorage,
            bool _applyToDocumentAutomationEnabled,
            IOcrService _ocrService,
            IFSSMetricLogger _pribevioMetricLogger,
            ILogger _logger,
            IVersionBuilderService _versionBuilderService,
            IProjectService _projectService,
            IOcrProvider _ocrSettingsProvider,
            IDocumentProcessingService _documentProcessingService,
            IFeatureManager _featureManager,
            IMaStatementPageService _maStatementPageService,
            IIcStatementPageService _icStatementPageService,
            IPyStatementPageService _pyStatementPageService,
            IVcStatementPageProvider _vcStatementPageProvider,
            IExportService _exportService,
            ITickmarkStampService _tickmarkStampService,
            IObservableEventHandler _observableEventHandler,
            IReadingOrderService _readingOrderService,
            PageNavigation _pageNavigation,
            NavigationViewModel _navigationViewModel,
            IDrawableItemsFactory _drawableItemsFactory = null)
        {
            projectService = _projectService;
            versionBuilderService = _versionBuilderService;
            logger = _logger;
            windowService = _windowService;
            versionService = _versionService;
            documentStorage = _documentStorage;
            ocrSettingsProvider = _ocrSettingsProvider;
            documentProcessingService = _documentProcessingService;
            featureManager = _featureManager;
            documentInputValidator = new DocumentInputValidator();
            ocrService = _ocrService;
            // Assigned through the properties, so the supplied services get their callbacks wired
            // here, before the page view models are created with them.
            MaStatementPageService = _maStatementPageService;
            IcStatementPageService = _icStatementPageService;
            PyStatementPageService = _pyStatementPageService;
            VcStatementPageProvider = _vcStatementPageProvider;
            tickmarkStampService = _tickmarkStampService;
            observableEventHandler = _observableEventHandler;
            readingOrderService = _readingOrderService;

            // Typed as the interface here, so callers may pass any IDrawableItemsFactory; the
            // default is the same concrete factory the other constructor builds.
            var drawableItemsFactory = _drawableItemsFactory ?? new DrawableItemsFactory(tickmarkStampService, new DefaultStyleProvider());

            pageNavigation = _pageNavigation;

            pageNavigation.OnMaPageDisplayed = OnMaPageSelected;
            pageNavigation.OnIcPageDisplayed = OnICPageSelected;
            pageNavigation.OnPyPageDisplayed = OnPyPageSelected;
            pageNavigation.OnVcPageDisplayed = OnVcPageSelected;
            pageNavigation.OnCalculatorMode = OnCalculatorMode;
            pageNavigation.OnShowCommentSidebar = ShowCommentsSidebar;
            pageNavigation.OnShowExportSidebar = ShowExportSidebar;
            pageNavigation.OnShowVersionSidebar = ShowVersionsSidebar;
            pageNavigation.OnCloseSidebar = HideSidebar;

            // Set before the pages for the same reason as in the other constructor: the
            // mathematical accuracy page setter reads NavigationViewModel.ToggleCalculator.
            NavigationViewModel = _navigationViewModel;

            MathematicalAccuracyPageViewModel?.Dispose();
            MathematicalAccuracyPageViewModel = new MathematicalAccuracyPageViewModel(_windowService,
                tickmarkStampService,
                _applyToDocumentAutomationEnabled,
                MaStatementPageService,
                drawableItemsFactory,
                featureManager,
                _pribevioMetricLogger,
                logger,
                observableEventHandler,
                versionService);

            InternalConsistencyPageViewModel = new InternalConsistencyPageViewModel(_windowService,
                tickmarkStampService,
                _applyToDocumentAutomationEnabled,
                IcStatementPageService,
                drawableItemsFactory,
                featureManager,
                _pribevioMetricLogger,
                logger);

            PriorYearConsistencyViewModel = new PriorYearConsistencyViewModel(_windowService,
                tickmarkStampService,
                _applyToDocumentAutomationEnabled,
                PyStatementPageService,
                drawableItemsFactory,
                featureManager,
                _pribevioMetricLogger,
                logger);

            VersionComparisonViewModel = new VersionComparisonViewModel(_windowService,
                tickmarkStampService,
                VcStatementPageProvider,
                new DocumentComparisonService(readingOrderService, logger),
                drawableItemsFactory,
                featureManager,
                logger,
                _pribevioMetricLogger);

            this.pageNavigation.SelectMa();

            SetupCommentSidebarViewModel(tickmarkStampService);

            if (versionService != null)
            {
                SetupVersionSidebarViewModel(_windowService);
            }

            SetupStatementViewerViewModel();

            // The export service comes from the caller instead of being assembled from a
            // PdfStatementExport.
            ExportSidebarViewModel = new ExportSidebarViewModel(_windowService,
                versionService,
                _exportService,
                logger,
                _pribevioMetricLogger);

            observableEventHandler.Subscribe(this);
            eventTypeActions = new Dictionary<(EventType, EventSequence), Action>
            {
                { (EventType.ExecuteEditCalculation, EventSequence.OnNext), () => EditCalculationEnabled = true },
                { (EventType.ExecuteEditCalculation, EventSequence.OnCompleted), () => EditCalculationEnabled = false },
            };
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gives the outgoing page a chance to run its OnNavigateAwayFromPage hook. It does nothing
        /// when no page is shown, when the page isn't an ITestPageActionHandler, or when the hook
        /// is null.
        /// </summary>
        private void BeforeNavigatingFromCurrentPage()
        {
            if (CurrentTestPageViewModel is null)
                return;

            (CurrentTestPageViewModel as ITestPageActionHandler)?.OnNavigateAwayFromPage?.Invoke();
        }

        /// <summary>
        /// Carries the page index over when leaving version comparison: if the VC primary viewer
        /// shows page 5 and the user picks the Ic tab, the Ic primary viewer is set to page 5. It
        /// changes nothing when the current page isn't version comparison or the target isn't Ma,
        /// Ic or Py.
        /// </summary>
        private void SetCurrentPageBasedOnVc(NavigationPagesIndex tabIndexToSelect)
        {
            if (CurrentTestPageViewModel is VersionComparisonViewModel)
            {
                int vcCurrentPageIndex = VersionComparisonViewModel.PrimaryStatementViewerViewModel.CurrentPage;
                switch (tabIndexToSelect)
                {
                    case NavigationPagesIndex.Ma:
                        MathematicalAccuracyPageViewModel.PrimaryStatementViewerViewModel.CurrentPage = vcCurrentPageIndex;
                        break;
                    case NavigationPagesIndex.Ic:
                        InternalConsistencyPageViewModel.PrimaryStatementViewerViewModel.CurrentPage = vcCurrentPageIndex;
                        break;
                    case NavigationPagesIndex.Py:
                        PriorYearConsistencyViewModel.PrimaryStatementViewerViewModel.CurrentPage = vcCurrentPageIndex;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each tab handler follows the same order: run the outgoing page's hook and copy the VC
        /// page index while CurrentTestPageViewModel still names the old page, then switch, then
        /// flag the new page's tickmarks for recalculation.
        /// </summary>
        private void OnMaPageSelected()
        {
            BeforeNavigatingFromCurrentPage();
            SetCurrentPageBasedOnVc(NavigationPagesIndex.Ma);
            CurrentTestPageViewModel = MathematicalAccuracyPageViewModel;
            MathematicalAccuracyPageViewModel.PrimaryStatementViewerViewModel.RecalculateTickmarks = true;
        }

        private void OnICPageSelected()
        {
            BeforeNavigatingFromCurrentPage();
            SetCurrentPageBasedOnVc(NavigationPagesIndex.Ic);
            CurrentTestPageViewModel = InternalConsistencyPageViewModel;
            InternalConsistencyPageViewModel.PrimaryStatementViewerViewModel.RecalculateTickmarks = true;
        }

        private void OnPyPageSelected()
        {
            BeforeNavigatingFromCurrentPage();
            SetCurrentPageBasedOnVc(NavigationPagesIndex.Py);
            CurrentTestPageViewModel = PriorYearConsistencyViewModel;
            PriorYearConsistencyViewModel.PrimaryStatementViewerViewModel.RecalculateTickmarks = true;
        }

        /// <summary>
        /// No page index is copied when entering version comparison; only the outgoing hook runs
        /// before the switch.
        /// </summary>
        private void OnVcPageSelected()
        {
            BeforeNavigatingFromCurrentPage();
            CurrentTestPageViewModel = VersionComparisonViewModel;
            VersionComparisonViewModel.PrimaryStatementViewerViewModel.RecalculateTickmarks = true;
        }

        /// <summary>
        /// Clears the selection in the primary viewers of the three test pages; the comparison page
        /// is not touched.
        /// </summary>
        private void OnClearCalculator()
        {
            MathematicalAccuracyPageViewModel.PrimaryStatementViewerViewModel.ClearSelection();
            InternalConsistencyPageViewModel.PrimaryStatementViewerViewModel.ClearSelection();
            PriorYearConsistencyViewModel.PrimaryStatementViewerViewModel.ClearSelection();
        }

        /// <summary>
        /// Hands each of the three test pages the calculator hooks of the navigation view model.
        /// Only the mathematical accuracy page also receives CalculateDeviation. The same
        /// OnClearCalculator is installed on the calculator as well, so clearing from either side
        /// empties the selections on all three pages.
        /// </summary>
        private void OnCalculatorMode()
        {
            MathematicalAccuracyPageViewModel.SetCalculationMode(
                NavigationViewModel.OpenCalculator,
                NavigationViewModel.CalculatorViewModel.AddOperands,
                OnClearCalculator,
                NavigationViewModel.CalculatorViewModel.CalculateDeviation,
                NavigationViewModel.CalculatorViewModel.UpdateKeys);

            InternalConsistencyPageViewModel.SetCalculationMode(
                NavigationViewModel.OpenCalculator,
                NavigationViewModel.CalculatorViewModel.AddOperands,
                OnClearCalculator,
                NavigationViewModel.CalculatorViewModel.UpdateKeys);

            PriorYearConsistencyViewModel.SetCalculationMode(
                NavigationViewModel.OpenCalculator,
                NavigationViewModel.CalculatorViewModel.AddOperands,
                OnClearCalculator,
                NavigationViewModel.CalculatorViewModel.UpdateKeys);

            NavigationViewModel.CalculatorViewModel.OnClearCalculator = OnClearCalculator;
        }

        /// <summary>
        /// Receives updates raised by the VC provider and refreshes the tickmark on the page that
        /// owns the item's type. VersionCompare items are refreshed on all three test pages, and
        /// any other type is ignored.
        /// </summary>
        private void OnReviewItemUpdated(QualeZo.Models.ReviewItem reviewItem)
        {
            switch (reviewItem.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    MathematicalAccuracyPageViewModel.RefreshTickmark(reviewItem);
                    break;
                case ReviewType.InternalConsistency:
                    InternalConsistencyPageViewModel.RefreshTickmark(reviewItem);
                    break;
                case ReviewType.PreviousYearConsistency:
                    PriorYearConsistencyViewModel.RefreshTickmark(reviewItem);
                    break;
                case ReviewType.VersionCompare:
                    MathematicalAccuracyPageViewModel.RefreshTickmark(reviewItem);
                    InternalConsistencyPageViewModel.RefreshTickmark(reviewItem);
                    PriorYearConsistencyViewModel.RefreshTickmark(reviewItem);
                    break;
            }
        }
        
        /// <summary>
        /// Removal counterpart of OnReviewItemUpdated, also fed by the VC provider: one page per
        /// test type, all three for VersionCompare items, and nothing for other types.
        /// </summary>
        private void ReviewItemRemoved(QualeZo.Models.ReviewItem reviewItem)
        {
            switch (reviewItem.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    MathematicalAccuracyPageViewModel.RemoveTickmark(reviewItem);
                    break;
                case ReviewType.InternalConsistency:
                    InternalConsistencyPageViewModel.RemoveTickmark(reviewItem);
                    break;
                case ReviewType.PreviousYearConsistency:
                    PriorYearConsistencyViewModel.RemoveTickmark(reviewItem);
                    break;
                case ReviewType.VersionCompare:
                    MathematicalAccuracyPageViewModel.RemoveTickmark(reviewItem);
                    InternalConsistencyPageViewModel.RemoveTickmark(reviewItem);
                    PriorYearConsistencyViewModel.RemoveTickmark(reviewItem);
                    break;
            }
        }

        /// <summary>
        /// Called by the Ma, Ic and Py services. The comment sidebar is always updated, but the VC
        /// provider is only told when the version-comparison tab is enabled.
        /// </summary>
        private void UpdateReviewItemInVc(ReviewItem reviewItem)
        {
            CommentSidebarViewModel.UpdateComments(new List<ReviewItem>() { reviewItem });
            if (false == NavigationViewModel.IsVcEnabled)
            {
                return;
            }

            VcStatementPageProvider.UpdateReviewItem(reviewItem, true);
        }

        /// <summary>
        /// Removes the item's comment from the sidebar first; the VC provider is only asked to
        /// remove the item when the comparison tab is enabled.
        /// </summary>
        private void RemoveReviewItemFromVc(ReviewItem reviewItem)
        {
            CommentSidebarViewModel.DeleteComments(new List<ReviewItem>() { reviewItem });
            if (false == NavigationViewModel.IsVcEnabled)
            {
                return;
            }

            VcStatementPageProvider.RemoveReviewItem(reviewItem, true);
        }

        /// <summary>
        /// A sidebar comment is created only when the item's comment holds non-whitespace text,
        /// while the VC provider receives every added item once comparison is enabled.
        /// </summary>
        private void AddReviewItemToVc(ReviewItem reviewItem)
        {
            if (false == string.IsNullOrWhiteSpace(reviewItem.Comment))
            {
                CommentSidebarViewModel.CreateComments(new List<ReviewItem>() { reviewItem });
            }

            if (false == NavigationViewModel.IsVcEnabled)
            {
                return;
            }

            VcStatementPageProvider.AddReviewItem(reviewItem);
        }

        /// <summary>
        /// A comment added in version comparison is refreshed in the sidebar and also added as a
        /// comment tickmark to the Ma, Ic and Py statement page services.
        /// </summary>
        private void OnVcCommentAdded(ReviewItem reviewItem)
        {
            CommentSidebarViewModel.UpdateComments(new List<ReviewItem>() { reviewItem });
            MaStatementPageService.AddCommentTickmark(reviewItem);
            IcStatementPageService.AddCommentTickmark(reviewItem);
            PyStatementPageService.AddCommentTickmark(reviewItem);
        }

        /// <summary>
        /// Sums the findings of the three test pages for the current-version counter in the version
        /// sidebar. The arithmetic is on int?: if either the Ma or the Ic count is null the sum is
        /// null and nothing is updated. The Py count is added only when its Findings exist; for
        /// example 3 + 2 + 4 reports 9.
        /// </summary>
        private void UpdateVersionSidebarFindingsCounter()
        {
            // Cast<object>().Count() counts a Findings sequence whatever its element type.
            var finding = MathematicalAccuracyPageViewModel?.ReviewSidebarViewModel?.Findings?.Cast<object>()?.Count();
            finding += InternalConsistencyPageViewModel?.ReviewSidebarViewModel?.Findings?.Cast<object>()?.Count();
            if (finding == null)
            {
                return;
            }

            if (priorYearConsistencyViewModel?.ReviewSidebarViewModel?.Findings != null)
            {
                finding += priorYearConsistencyViewModel?.ReviewSidebarViewModel?.Findings?.Cast<object>()?.Count();
            }

            VersionSidebarViewModel.UpdateCurrentVersionFindings(Convert.ToInt32(finding));
        }

        /// <summary>
        /// Clicking a comment in the sidebar routes to NavigateToReviewItem, and choosing its page
        /// routes to NavigateToPage.
        /// </summary>
        private void SetupCommentSidebarViewModel(ITickmarkStampService tickmarkStampService)
        {
            CommentSidebarViewModel = new CommentSidebarViewModel(tickmarkStampService, logger)
            {
                OnNavigateToReviewItem = NavigateToReviewItem,
                OnNavigateToPage = NavigateToPage
            };
        }

        /// <summary>
        /// True only when the shown page matches the item's type for the three test types.
        /// VersionCompare items always give false, so they never count as already on the right
        /// page.
        /// </summary>
        private bool IsCurrentTestPage(ReviewType type)
        {
            if (((CurrentTestPageViewModel is MathematicalAccuracyPageViewModel) && (type == ReviewType.MathematicalAccuracy)) ||
                ((CurrentTestPageViewModel is InternalConsistencyPageViewModel) && (type == ReviewType.InternalConsistency)) ||
                ((CurrentTestPageViewModel is PriorYearConsistencyViewModel) && (type == ReviewType.PreviousYearConsistency)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Switches tabs through the navigation commands and then refreshes the target page's
        /// viewers; Ic and VC also refresh their reference viewer. It returns early when the item's
        /// page is already shown, and throws for an unsupported review type.
        /// </summary>
        private void NavigateToPage(ReviewItem reviewItem)
        {
            if (IsCurrentTestPage(reviewItem.Type))
            {
                return;
            }

            switch (reviewItem.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    NavigationViewModel.SwitchToMaCommand.Execute(null);
                    MathematicalAccuracyPageViewModel.PrimaryStatementViewerViewModel.Refresh();
                    break;

                case ReviewType.InternalConsistency:
                    NavigationViewModel.SwitchToIcCommand.Execute(null);
                    InternalConsistencyPageViewModel.PrimaryStatementViewerViewModel.Refresh();
                    InternalConsistencyPageViewModel.ReferenceStatementViewerViewModel.Refresh();
                    break;

                case ReviewType.PreviousYearConsistency:
                    NavigationViewModel.SwitchToPyCommand.Execute(null);
                    PriorYearConsistencyViewModel.PrimaryStatementViewerViewModel.Refresh();
                    break;

                case ReviewType.VersionCompare:
                    NavigationViewModel.SwitchToVcCommand.Execute(null);
                    VersionComparisonViewModel.PrimaryStatementViewerViewModel.Refresh();
                    VersionComparisonViewModel.ReferenceStatementViewerViewModel.Refresh();
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported review type ${reviewItem.Type}");
            }
        }

        /// <summary>
        /// Hands the scroll-and-flyout action to the window service along with whether the item's
        /// page is already shown, then logs the step.
        /// </summary>
        private void NavigateToReviewItem(QualeZo.Models.ReviewItem reviewItem)
        {
            Action<QualeZo.Models.ReviewItem> navigateAction = new Action<QualeZo.Models.ReviewItem>(NavigateToReviewItemAction);
            windowService.ExecuteActionOnWindow(navigateAction, reviewItem, IsCurrentTestPage(reviewItem.Type));
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $NavigateToReviewItem action"));
        }

        /// <summary>
        /// Scrolls the matching page to the item and opens its flyout through the primary viewer's
        /// hook, if one is set. Unsupported types throw.
        /// </summary>
        private void NavigateToReviewItemAction(QualeZo.Models.ReviewItem reviewItem)
        {
            switch (reviewItem.Type)
            {
                case ReviewType.MathematicalAccuracy:
                    MathematicalAccuracyPageViewModel.ScrollToReviewItem(reviewItem);
                    MathematicalAccuracyPageViewModel.PrimaryStatementViewerViewModel.OnOpenFlyoutNextToReviewItem?.Invoke(reviewItem);
                    break;

                case ReviewType.InternalConsistency:
                    InternalConsistencyPageViewModel.ScrollToReviewItem(reviewItem);
                    InternalConsistencyPageViewModel.PrimaryStatementViewerViewModel.OnOpenFlyoutNextToReviewItem?.Invoke(reviewItem);
                    break;

                case ReviewType.PreviousYearConsistency:
                    PriorYearConsistencyViewModel.ScrollToReviewItem(reviewItem);
                    PriorYearConsistencyViewModel.PrimaryStatementViewerViewModel.OnOpenFlyoutNextToReviewItem?.Invoke(reviewItem);
                    break;

                case ReviewType.VersionCompare:
                    VersionComparisonViewModel.ScrollToReviewItem(reviewItem);
                    VersionComparisonViewModel.PrimaryStatementViewerViewModel.OnOpenFlyoutNextToReviewItem?.Invoke(reviewItem);
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported review type ${reviewItem.Type}");
            }
        }

        /// <summary>
        /// Builds the version sidebar, routes its version activation to ActivateVersion, loads
        /// every known version and attaches the new-version command. Any exception is logged and
        /// swallowed so construction continues, and the sidebar may then exist without all versions
        /// or without that command.
        /// </summary>
        private void SetupVersionSidebarViewModel(IWindowService windowService)
        {
            try
            {
                VersionSidebarViewModel = new VersionSidebarViewModel(versionService, logger)
                {
                    OnVersionActivated = ActivateVersion
                };

                // The versions are copied into a list once before being added one at a time to the
                // sidebar.
                var allVersions = versionService.GetAllVersions().ToList();
                foreach (var version in allVersions)
                {
                    VersionSidebarViewModel.AddVersion(version);
                }
                VersionSidebarViewModel.OpenNewVersionWindow = VersionSidebar_OpenNewVersionWindow(windowService);
            }
            catch (Exception exception)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $SetupVersionSidebarViewModel", exception));
            }
        }

        /// <summary>
        /// Returns the command behind the sidebar's new-version button. Each run selects the
        /// current project in document storage, builds a fresh new-version window view model wired
        /// to OnNewVersionAdded, and shows the window.
        /// </summary>
        private RelayCommand VersionSidebar_OpenNewVersionWindow(IWindowService windowService)
        {
            return new RelayCommand(() =>
            {
                // Document storage is pointed at the current project before the new window view
                // model, which receives that storage, starts using it.
                documentStorage.SelectProject(projectService.GetCurrentProject().Id);
                _newVersionWindowViewModel = new NewVersionWindowViewModel(
                    windowService,
                    documentStorage,
                    versionBuilderService,
                    documentInputValidator,
                    ocrSettingsProvider,
                    logger,
                    generalSettings,
                    fileHashProvider)
                {
                    OnNewVersionAdded = OnNewVersionAdded
                };

                // The latest version's prior-year document is preselected in the window, so a new
                // version keeps the same comparison year unless the user changes it.
                var priorYearDocument = versionService.GetLatestVersion().PreviousYearDocument;
                if (priorYearDocument != null)
                {
                    _newVersionWindowViewModel.SelectPriorYearDocument(priorYearDocument.Id);
                }

                windowService.Show<NewVersionWindow>(_newVersionWindowViewModel);
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $VersionSidebar_OpenNewVersionWindow action."));
            });
        }

        /// <summary>
        /// Runs when the window reports a new version. It closes the window, adds the project's
        /// latest version to the sidebar and activates it, then shows an informational dialog with
        /// three paragraphs, the last one in semibold.
        /// </summary>
        private void OnNewVersionAdded()
        {
            _newVersionWindowViewModel.CloseWindow();
            var latestVersion = projectService.VersionService.GetLatestVersion();
            VersionSidebarViewModel.AddVersion(latestVersion);
            ActivateVersion(latestVersion);
            var messageBoxVm = new FormattedMessageBoxViewModel(
                new List<Paragraph>()
                {
                    new Paragraph() { Text = PRIBEVIOResources.Info_IxdeLiaNewVersionReview, Weight = FontWeights.Normal },
                    new Paragraph() { Text = PRIBEVIOResources.Info_UseVersionCompareForUntransferredTickmarks, Weight = FontWeights.Normal },
                    new Paragraph() { Text = PRIBEVIOResources.Info_UseProfessionalJudgementForValidation, Weight = FontWeights.SemiBold } 
                },
                PRIBEVIOResources.Message_DisplayName);
            windowService.ShowDialogWindow<FormattedMessageBox>(messageBoxVm);
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $CreateNewVersionCommand command."));
        }

        /// <summary>
        /// Makes a version the one shown on every page. An equal version that is already active is
        /// skipped. Any exception is logged instead of propagated, and activeVersion is refreshed
        /// from the service either way.
        /// </summary>
        private void ActivateVersion(PRIBEVIOVersion version)
        {
            if(activeVersion != null && activeVersion.Equals(version))
            {
                return;
            }

            try
            {
                BeforeNavigatingFromCurrentPage();

                // The prior-year tab needs both documents. Disabling it while it is shown falls
                // back to the Ma page before the version is switched.
                bool priorYearEnabled = version?.CurrentYearDocument != null && version?.PreviousYearDocument != null;
                NavigationViewModel.IsPyEnabled = priorYearEnabled;
                if (!priorYearEnabled && CurrentTestPageViewModel is PriorYearConsistencyViewModel)
                {
                    NavigationViewModel.FallBackToMaPage();
                }

                // The service is switched first, so reads of the active version made later, such
                // as by the rotate methods, see the new one.
                versionService.SwitchVersion(version);
                // Only the latest version is editable. Activating an older version gives readOnly
                // true, because the latest version is a different object, and every page is then
                // set up as read-only.
                bool readOnly = !ReferenceEquals(versionService.GetLatestVersion(), version);

                MathematicalAccuracyPageViewModel.SetVersion(version, readOnly);
                // This recomputes IsPyEnabled and IsVcEnabled from the version count; IsVcEnabled
                // is then overwritten by the comparison check below.
                SetupStatementViewerViewModel(version);
                InternalConsistencyPageViewModel.SetVersion(version, readOnly);

                // The prior-year page is only given versions that have a prior-year document;
                // otherwise it keeps its earlier state while its tab is disabled.
                if (version?.PreviousYearDocument != null)
                {
                    PriorYearConsistencyViewModel.SetVersion(version, readOnly);
                }

                // Comparison is enabled only when a previous version exists, so the first version
                // of a project has no comparison tab.
                var comparedVersion = versionService.GetPreviousVersion(version);
                if (comparedVersion != null)
                {
                    VersionComparisonViewModel.SetVersion(version, comparedVersion, readOnly);
                    NavigationViewModel.IsVcEnabled = true;
                }
                else
                {
                    NavigationViewModel.IsVcEnabled = false;
                }

                // The comment sidebar is rebuilt from all comments of the new version; a null
                // version throws here and ends in the catch.
                CommentSidebarViewModel.Init(version.GetAllComments());

                // This check runs after IsVcEnabled has its final value, so a shown comparison
                // page that has just become unavailable falls back to the Ma page.
                if (NavigationViewModel.IsVcEnabled == false && CurrentTestPageViewModel is VersionComparisonViewModel)
                {
                    NavigationViewModel.FallBackToMaPage();
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ActivateVersion command."));
            }
            catch (Exception exception)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $ActivateVersion", exception));
            }

            // Taken from the service rather than the argument. If the call failed before
            // SwitchVersion, the old active version is kept and a retry with the same version is
            // not skipped.
            activeVersion = versionService.GetActiveVersion();
        }

        /// <summary>
        /// Sets tab enablement from a version, using the service's active version when none is
        /// passed. The prior-year tab needs both documents. Comparison is enabled when more than
        /// one version exists, so two versions give true and one gives false; without a version
        /// service the lifted null &gt; 1 comparison gives false.
        /// </summary>
        private void SetupStatementViewerViewModel(PRIBEVIOVersion version = null)
        {
            if (version == null && versionService != null)
            {
                version = versionService.GetActiveVersion();
            }

            NavigationViewModel.IsPyEnabled = version?.CurrentYearDocument != null && version?.PreviousYearDocument != null;
            NavigationViewModel.IsVcEnabled = versionService?.GetAllVersions().Count() > 1;
        }

        /// <summary>
        /// Added, removed and updated callbacks are assigned and so replace any earlier handler.
        /// The suggestion-applied event is subscribed with +=, so every call adds another
        /// TryOpenCalculator handler.
        /// </summary>
        private void InitializeReviewItemChangeSubscriber(IReviewItemChangeSubscriber reviewItemChangeSubscriber)
        {
            reviewItemChangeSubscriber.OnReviewItemAdded = AddReviewItemToVc;
            reviewItemChangeSubscriber.OnReviewItemSuggestionManuallyApplied += TryOpenCalculator;
            reviewItemChangeSubscriber.OnReviewItemRemoved = RemoveReviewItemFromVc;
            reviewItemChangeSubscriber.OnReviewItemUpdated = UpdateReviewItemInVc;
        }

        /// <summary>
        /// Opens the calculator only for a declined mathematical accuracy item that has at least
        /// two context items; a declined item with one context item does nothing.
        /// </summary>
        private void TryOpenCalculator(QualeZo.Models.ReviewItem reviewItem)
        {
            if (reviewItem.Type == ReviewType.MathematicalAccuracy && reviewItem.Status == ReviewStatus.Declined && reviewItem.ContextItems.Count >= 2)
            {
                mathematicalAccuracyPageViewModel.ShowCalculator(reviewItem);
            }
        }

        /// <summary>
        /// The VC provider's removals, updates and comment additions are routed to the handlers
        /// that update the Ma, Ic and Py pages and the comment sidebar.
        /// </summary>
        private void InitializeVcReviewItemChangeSubscriber(IVcReviewItemChangeSubscriber vcReviewItemChangeSubscriber)
        {
            vcReviewItemChangeSubscriber.OnReviewItemRemoved = ReviewItemRemoved;
            vcReviewItemChangeSubscriber.OnVcCommentAdded = OnVcCommentAdded;
            vcReviewItemChangeSubscriber.OnReviewItemUpdated = OnReviewItemUpdated;
        }

        /// <summary>
        /// Called from every page property setter. Every page reports review-item changes to the
        /// findings counter and rotates its primary document through RotateCurrentYearDocument. The
        /// reference document differs per page: the current-year document for Ic, the prior-year
        /// document for Py, and the previous version's document for version comparison. The
        /// mathematical accuracy page instead gets the calculator toggle.
        /// </summary>
        private void InitializeTestPageActionHandler(ITestPageActionHandler testPageActionHandler)
        {
            testPageActionHandler.OnReviewItemsChanged = UpdateVersionSidebarFindingsCounter;
            testPageActionHandler.OnRotatePrimaryDocumentPage = RotateCurrentYearDocument;

            if (testPageActionHandler is MathematicalAccuracyPageViewModel mathematicalAccuracyPageViewModel)
            {
                mathematicalAccuracyPageViewModel.ToggleCalculator = NavigationViewModel.ToggleCalculator;
            }
            else if (testPageActionHandler is InternalConsistencyPageViewModel internalConsistencyPageViewModel)
            {
                internalConsistencyPageViewModel.OnRotateReferenceDocumentPage = RotateCurrentYearDocument;
            }
            else if (testPageActionHandler is PriorYearConsistencyViewModel priorYearConsistencyViewModel)
            {
                priorYearConsistencyViewModel.OnRotateReferenceDocumentPage = RotatePriorYearDocument;
            }
            else if (testPageActionHandler is VersionComparisonViewModel versionComparisonViewModel)
            {
                versionComparisonViewModel.OnRotateReferenceDocumentPage = RotateComparedDocument;
            }
        }

        #region Rotate

        /// <summary>
        /// Rotates a page of the active version's current-year document on a worker task while a
        /// loading box is shown. On success, every viewer that displays that document gets the new
        /// stream: the Ma primary, the Ic primary and reference, and the Py and VC primaries when
        /// those pages exist.
        /// </summary>
        private void RotateCurrentYearDocument(int pageNumber, int angle)
        {
            var loadingBoxVm = new LoadingBoxWindowViewModel(Properties.Resources.Rotate_Page_Message, false, windowService);
            Task.Run(() =>
            {
                try
                {
                    var currentYearDocument = versionService.GetActiveVersion().CurrentYearDocument;
                    // Blocking on Result ties up only the worker thread; a failure arrives as an
                    // exception caught below and is logged.
                    var result = documentProcessingService.TryRotateDocumentPage(currentYearDocument, pageNumber, angle).Result;
                    if (result)
                    {
                        // Viewer updates must run on the UI thread, so they are sent synchronously
                        // to the dispatcher at Send, its highest priority.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The cached data is invalidated before the stream is read again;
                            // otherwise the viewers would receive the stream from before the
                            // rotation.
                            currentYearDocument.InvalidateCachedDocumentData();
                            var documentStream = currentYearDocument.GetCachedStream();
                            mathematicalAccuracyPageViewModel.PrimaryStatementViewerViewModel.UpdateDocument(documentStream);
                            internalConsistencyPageViewModel.PrimaryStatementViewerViewModel.UpdateDocument(documentStream);
                            internalConsistencyPageViewModel.ReferenceStatementViewerViewModel.UpdateDocument(documentStream);
                            priorYearConsistencyViewModel?.PrimaryStatementViewerViewModel.UpdateDocument(documentStream);
                            versionComparisonViewModel?.PrimaryStatementViewerViewModel.UpdateDocument(documentStream);
                        }, DispatcherPriority.Send);
                    }
                }
                catch(Exception exception)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $RotateCurrentYearDocument", exception));
                }
                finally
                {
                    // The loading box is closed whether the rotation succeeded, returned false or
                    // threw.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        windowService?.Close(loadingBoxVm);
                    }, DispatcherPriority.Send);
                }
            });

            // The box is shown from the calling thread once the worker has been started.
            windowService?.Show<LoadingBoxWindow>(loadingBoxVm);
        }

        /// <summary>
        /// Same flow as RotateCurrentYearDocument for the active version's prior-year document. It
        /// returns at once when no prior-year page exists, and only updates the prior-year page's
        /// reference viewer.
        /// </summary>
        private void RotatePriorYearDocument(int pageNumber, int angle)
        {
            if(priorYearConsistencyViewModel == null)
            {
                return;
            }
            var loadingBoxVm = new LoadingBoxWindowViewModel("Rotating Page...", false, windowService);
            Task.Run(() =>
            {
                try
                {
                    var priorYearDocument = versionService.GetActiveVersion().PreviousYearDocument;
                    var result = documentProcessingService.TryRotateDocumentPage(priorYearDocument, pageNumber, angle).Result;
                    if (result)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            priorYearDocument.InvalidateCachedDocumentData();
                            var documentStream = priorYearDocument.GetCachedStream();
                            priorYearConsistencyViewModel.ReferenceStatementViewerViewModel.UpdateDocument(documentStream);
                        }, DispatcherPriority.Send);
                    }
                }
                catch (Exception exception)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $RotatePriorYearDocument", exception));
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        windowService?.Close(loadingBoxVm);
                    }, DispatcherPriority.Send);
                }
            });

            windowService?.Show<LoadingBoxWindow>(loadingBoxVm);
        }

        /// <summary>
        /// Rotates a page of the previous version's current-year document, which version comparison
        /// shows as its reference. It returns at once when there is no comparison page.
        /// </summary>
        private void RotateComparedDocument(int pageNumber, int angle)
        {
            if (versionComparisonViewModel == null)
            {
                return;
            }
            var loadingBoxVm = new LoadingBoxWindowViewModel(Properties.Resources.Rotate_Page_Message, false, windowService);
            Task.Run(() =>
            {
                try
                {
                    var activeVersion = versionService.GetActiveVersion();
                    var comparedDocument = versionService.GetPreviousVersion(activeVersion)?.CurrentYearDocument;
                    var result = documentProcessingService.TryRotateDocumentPage(comparedDocument, pageNumber, angle).Result;
                    if (result)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The reference viewer's page is read before its stream is replaced
                            // and refreshed, then restored: a user on page 7 is still on page 7
                            // after the rotation.
                            var currentPage = versionComparisonViewModel.ReferenceStatementViewerViewModel.CurrentPage;
                            comparedDocument?.InvalidateCachedDocumentData();
                            var documentStream = comparedDocument?.GetCachedStream();
                            versionComparisonViewModel.ReferenceStatementViewerViewModel.DocumentByteStream = documentStream;
                            versionComparisonViewModel.ReferenceStatementViewerViewModel.Refresh();
                            versionComparisonViewModel.ReferenceStatementViewerViewModel.CurrentPage = currentPage;
                        }, DispatcherPriority.Send);
                    }
                }
                catch (Exception exception)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $RotateComparedDocument", exception));
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        windowService?.Close(loadingBoxVm);
                    }, DispatcherPriority.Send);
                }
            });

            windowService?.Show<LoadingBoxWindow>(loadingBoxVm);
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// SetProperty raises change notification only when a different page is assigned.
        /// </summary>
        public ObservableObject CurrentTestPageViewModel
        {
            get => currentTestPageViewModel;
            set
            {
                SetProperty(ref currentTestPageViewModel, value);
            }
        }

        /// <summary>
        /// Switched on and off by the ExecuteEditCalculation entries in eventTypeActions and
        /// switched off by both commands below.
        /// </summary>
        public bool EditCalculationEnabled
        {
            get => _editCalculationEnabled;
            set
            {
                SetProperty(ref _editCalculationEnabled, value);
            }
        }

        /// <summary>
        /// Created once on first access. It leaves edit mode locally, then notifies the shared
        /// handler that ExecuteEditCalculation has completed.
        /// </summary>
        public ICommand SaveEditCalculationCommand
        {
            get
            {
                if (_saveEditCalculationCommand == null)
                {
                    _saveEditCalculationCommand = new RelayCommand(() =>
                    {
                        EditCalculationEnabled = false;
                        observableEventHandler.Notify(EventSequence.OnCompleted, EventType.ExecuteEditCalculation);
                    });
                }

                return _saveEditCalculationCommand;
            }
        }

        /// <summary>
        /// Created once on first access. Nothing happens unless the user confirms leaving; then
        /// edit mode is turned off and CancelEditCalculation is broadcast. That event has no entry
        /// in eventTypeActions, so this instance's OnNext does not react to it.
        /// </summary>
        public ICommand CancelEditCalculationCommand
        {
            get 
            {
                if (_cancelEditCalculationCommand == null)
                {
                    _cancelEditCalculationCommand = new RelayCommand(() =>
                    {
                        if (windowService.ShowEditCalculationExitConfirmation())
                        {
                            EditCalculationEnabled = false;
                            observableEventHandler.Notify(EventSequence.OnNext, EventType.CancelEditCalculation);
                        }
                    });
                }

                return _cancelEditCalculationCommand; 
            }
        }

        /// <summary>
        /// Each assignment, including a repeated one, runs InitializeTestPageActionHandler again
        /// after the change notification, so the page's callbacks are always set up for the value
        /// just stored.
        /// </summary>
        public MathematicalAccuracyPageViewModel MathematicalAccuracyPageViewModel 
        { 
            get => mathematicalAccuracyPageViewModel;
            set
            {
                SetProperty(ref mathematicalAccuracyPageViewModel, value);
                InitializeTestPageActionHandler(mathematicalAccuracyPageViewModel);
            }
        }

        public InternalConsistencyPageViewModel InternalConsistencyPageViewModel 
        { 
            get => internalConsistencyPageViewModel;
            set
            {
                SetProperty(ref internalConsistencyPageViewModel, value);
                InitializeTestPageActionHandler(internalConsistencyPageViewModel);
            }
        }

        public PriorYearConsistencyViewModel PriorYearConsistencyViewModel 
        { 
            get => priorYearConsistencyViewModel;
            set
            {
                SetProperty(ref priorYearConsistencyViewModel, value);
                InitializeTestPageActionHandler(priorYearConsistencyViewModel);
            }
        }

        public VersionComparisonViewModel VersionComparisonViewModel 
        { 
            get => versionComparisonViewModel; 
            set
            {
                SetProperty(ref versionComparisonViewModel, value);
                InitializeTestPageActionHandler(versionComparisonViewModel);
            }
        }

        public bool VersionsSidebarVisible
        {
            get => versionsSidebarVisible;
            set => SetProperty(ref versionsSidebarVisible, value);
        }

        public bool ExportSidebarVisible
        {
            get => exportSidebarVisible;
            set => SetProperty(ref exportSidebarVisible, value);
        }

        public bool CommentsSidebarVisible
        {
            get => commentsSidebarVisible;
            set => SetProperty(ref commentsSidebarVisible, value);
        }

        public string SidebarTitle
        {
            get => sidebarTitle;
            set => SetProperty(ref sidebarTitle, value);
        }

        public bool SidebarVisible
        {
            get => sidebarVisible;
            set => SetProperty(ref sidebarVisible, value);
        }

        /// <summary>
        /// Plain auto-properties without change notification. VersionSidebarViewModel is null when
        /// the view model was built without a version service.
        /// </summary>
        public VersionSidebarViewModel VersionSidebarViewModel { get; set; }

        public CommentSidebarViewModel CommentSidebarViewModel { get; set; }

        public ExportSidebarViewModel ExportSidebarViewModel { get; set; }

        public NavigationViewModel NavigationViewModel
        {
            get => navigationViewModel;
            set
            {
                SetProperty(ref navigationViewModel, value);
            }
        }

        public bool IsCurrentPage
        {
            get => isCurrentPage;
            set
            {
                SetProperty(ref isCurrentPage, value);
            }
        }

        /// <summary>
        /// Stores the event for a later OnCompleted and runs the action registered for the pair
        /// (event, OnNext), if any.
        /// </summary>
        public void OnNext(EventType value)
        {
            _currentEvent = value;
            if (eventTypeActions.TryGetValue((value, EventSequence.OnNext), out var action))
            {
                action?.Invoke();
            }
        }

        /// <summary>
        /// Stream errors are only logged and change no state.
        /// </summary>
        public void OnError(Exception error)
        {
            logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $OnError of $ReviewPageViewModel", error));
        }

        /// <summary>
        /// Uses the event stored by OnNext: after OnNext(ExecuteEditCalculation), OnCompleted turns
        /// edit mode off. Without a prior OnNext the stored event is None, which has no entry, so
        /// nothing runs. The stored event is reset afterwards.
        /// </summary>
        public void OnCompleted()
        {
            if (eventTypeActions.TryGetValue((_currentEvent, EventSequence.OnCompleted), out var action))
            {
                action?.Invoke();
            }

            _currentEvent = EventType.None;
        }

        /// <summary>
        /// Clearing the shown page and resetting the navigation selection sit outside the _disposed
        /// guard, so they run on every call. Unsubscribing and disposing the mathematical accuracy
        /// page run once.
        /// </summary>
        public void Dispose()
        {
            CurrentTestPageViewModel = null;
            pageNavigation.ResetSelection();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The managed cleanup runs only when called with disposing true, which is what Dispose
        /// passes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                observableEventHandler.Unsubscribe(this);
                MathematicalAccuracyPageViewModel.Dispose();
            }

            _disposed = true;
        }
        #endregion

        #region Show navigation sidebar
        private readonly PageNavigation pageNavigation;
        /// <summary>
        /// Keyed by (event, phase); filled by both constructors and read by OnNext and OnCompleted.
        /// </summary>
        private readonly Dictionary<(EventType type, EventSequence sequence), Action> eventTypeActions;

        /// <summary>
        /// Unlike the other two Show methods it has no early return, so every call resets the title
        /// and logs.
        /// </summary>
        private void ShowExportSidebar()
        {
            SidebarVisible = true;
            VersionsSidebarVisible = false;
            CommentsSidebarVisible = false;

            SidebarTitle = Properties.Resources.Navigation_Title_Export;
            ExportSidebarVisible = true;
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ShowExportSidebar action."));
        }

        /// <summary>
        /// When the comments panel is already flagged, only the container is shown again, which
        /// reopens it after HideSidebar without resetting the title or logging.
        /// </summary>
        private void ShowCommentsSidebar()
        {
            SidebarVisible = true;
            if (CommentsSidebarVisible)
            {
                return;
            }

            ExportSidebarVisible = false;
            VersionsSidebarVisible = false;

            CommentsSidebarVisible = true;
            SidebarTitle = Properties.Resources.Navigation_Title_Comments;
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ShowCommentsSidebar action."));
        }

        /// <summary>
        /// Same pattern as the comments panel: reopen only when already flagged, otherwise switch
        /// the other two panels off and set the versions title.
        /// </summary>
        private void ShowVersionsSidebar()
        {
            SidebarVisible = true;
            if (VersionsSidebarVisible)
            {
                return;
            }

            ExportSidebarVisible = false;
            CommentsSidebarVisible = false;

            VersionsSidebarVisible = true;
            SidebarTitle = Properties.Resources.Navigation_Title_Versions;
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ShowVersionsSidebar action."));
        }

        /// <summary>
        /// Only the container is hidden; the panel flags are kept, so the next request for the same
        /// panel just reopens it.
        /// </summary>
        private void HideSidebar()
        {
            SidebarVisible = false;
        }
        #endregion
    }
}
