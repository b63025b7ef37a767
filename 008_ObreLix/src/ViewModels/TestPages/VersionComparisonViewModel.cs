/*
 * Drives a side-by-side comparison of two document versions: the current version sits in an
 * editable primary viewer and the previous one in a read-only reference viewer. SetVersion loads
 * both viewers and fills the sidebar with tickmarks that were not transferred. It also starts an
 * asynchronous comparison, whose callback adds the changes to both page sets and ends the loading
 * state. Scroll events from either viewer are mapped through the comparison service into the other
 * viewer, with checks on distance and direction. Clicks and drag selections on the primary viewer
 * select review items and open a single-item flyout, a new-comment flyout or a group flyout.
 * Closing a flyout writes its edits back through the page provider, which holds the review items
 * and the selection, and then refreshes the primary viewer.
 */
using QualeZo.Extensions;
using QualeZo.Models;
using QualeZo.Services;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages.VC;
using ObreLix.Services;
using ObreLix.Services.DocumentComparison;
using ObreLix.Services.Logging;
using ObreLix.ViewModels.Controls;
using ObreLix.ViewModels.Controls.DocumentViewer;
using ObreLix.ViewModels.Dialog;
using ObreLix.Views.Controls;
using ObreLix.Views.Dialog;
using Microsoft.FeatureManagement;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace ObreLix.ViewModels.TestPages
{
    /// <summary>
    /// Holds the two viewer view models, the sidebar and the open-flyout state for the comparison
    /// page. SetVersion must run before the scroll mapping and the comparison callback can use the
    /// stored versions.
    /// </summary>
    public class VersionComparisonViewModel : ObservableObject, ITestPageActionHandler
    {
        /// <summary>
        /// Items taken from the provider's selection by TrySelectFindings. The group flyout logic
        /// reads them, and CloseGroupFlyout and RemoveSelectedReviewItems reset them to an empty
        /// list.
        /// </summary>
        public IEnumerable<ReviewItem> SelectedReviewItems { get; set; }

        /// <summary>
        /// The open group flyout, or null. CloseGroupFlyout uses null to know there is nothing to
        /// apply or clear.
        /// </summary>
        protected GroupFlyoutViewModel contextGroupFlyoutViewModel { get; set; }

        private readonly IFSSMetricLogger pribevioMetricLogger;

        private readonly ITickmarkStampService tickmarkStampService;

        private readonly IWindowService windowService;

        private readonly ILogger logger;

        private readonly IFeatureManager featureManager;

        private readonly IVcStatementPageProvider vcStatementPageProvider;

        private readonly IDocumentComparisonService documentComparisonService;

        private readonly IDrawableItemsFactory drawableItemsFactory;

        /// <summary>
        /// Versions stored by SetVersion. Both stay null until its first call, which
        /// SetReferenceScrollPosition checks.
        /// </summary>
        private PRIBEVIOVersion currentVersion;

        private PRIBEVIOVersion previousVersion;

        /// <summary>
        /// Source of the token for the running comparison. SetVersion cancels the previous source
        /// and then replaces it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Custom-tickmark flyout state for the item shown in the single-item flyout. It is rebuilt
        /// each time the flyout of an existing review item opens.
        /// </summary>
        private CustomTickmarksFlyoutViewModel customTickmarksFlyoutViewModel;

        /// <summary>
        /// Copied from SetVersion's readonlyView. It stops primary clicks and group flyouts, and it
        /// is passed to each context flyout.
        /// </summary>
        private bool isReadOnly;

        private IRelayCommand removeSelectedTickmarksCommand;

        /// <summary>
        /// Created on first read, so the same command instance is handed to every group flyout as
        /// its RemoveAll action.
        /// </summary>
        public IRelayCommand RemoveSelectedTickmarksCommand
        {
            get => removeSelectedTickmarksCommand ??= new RelayCommand(RemoveSelectedReviewItems);
            set
            {
                removeSelectedTickmarksCommand = value;
            }
        }

        private VersionComparisonSidebarViewModel versionComparisonSidebarViewModel;

        public VersionComparisonSidebarViewModel VersionComparisonSidebarViewModel
        {
            get => versionComparisonSidebarViewModel;
            set => SetProperty(ref versionComparisonSidebarViewModel, value);
        }

        private SyncStatementViewerViewModel primaryStatementViewerViewModel;

        public SyncStatementViewerViewModel PrimaryStatementViewerViewModel
        {
            get => primaryStatementViewerViewModel;
            set => SetProperty(ref primaryStatementViewerViewModel, value);
        }

        private SyncStatementViewerViewModel referenceStatementViewerViewModel;

        public SyncStatementViewerViewModel ReferenceStatementViewerViewModel
        {
            get => referenceStatementViewerViewModel;
            set => SetProperty(ref referenceStatementViewerViewModel, value);
        }

        /// <summary>
        /// Last points reported by each viewer during syncing. They serve as the starting point
        /// when judging scroll direction.
        /// </summary>
        private StatementPoint lastReferenceViewCenterPosition;

        private StatementPoint lastPrimaryViewCenterPosition;

        /// <summary>
        /// The existing item being edited in the single-item flyout, or null when the open flyout
        /// creates a new comment.
        /// </summary>
        public ReviewItem ContextReviewItem { get; set; }
        public FlyoutViewModel ContextFlyoutViewModel { get; set; }

        public Action OnReviewItemsChanged { get; set; }

        /// <summary>
        /// Set to CloseFlyout in the constructor, so leaving the page commits an open flyout just
        /// like a normal close.
        /// </summary>
        public Action OnNavigateAwayFromPage { get; set; }

        /// <summary>
        /// Rotation requests from the viewers are forwarded through these actions. When an action
        /// is unset, a rotation does nothing here.
        /// </summary>
        public Action<int, int> OnRotatePrimaryDocumentPage { get; set; }

        public Action<int, int> OnRotateReferenceDocumentPage { get; set; }

        public VersionComparisonViewModel(IWindowService _windowService, ITickmarkStampService _tickmarkStampService, IVcStatementPageProvider _statementPageProvider, IDocumentComparisonService _documentComparisonService, IDrawableItemsFactory _drawableItemsFactory, IFeatureManager _featureManager, ILogger _logger, IFSSMetricLogger _pribevioMetricLogger)
        {
            documentComparisonService = _documentComparisonService;
            tickmarkStampService = _tickmarkStampService;
            windowService = _windowService;
            logger = _logger;
            pribevioMetricLogger = _pribevioMetricLogger;
            featureManager = _featureManager;
            vcStatementPageProvider = _statementPageProvider;
            drawableItemsFactory = _drawableItemsFactory;

            // Both viewers report scroll changes to the same handler and pass themselves as the
            // source. Only the primary viewer reports drag selections, so findings are selected on
            // the current version only.
            PrimaryStatementViewerViewModel = new SyncStatementViewerViewModel(OnScrollPositionChanged, drawableItemsFactory, featureManager, logger)
            {
                OnSelectingFindings = TrySelectFindings,
            };

            ReferenceStatementViewerViewModel = new SyncStatementViewerViewModel(OnScrollPositionChanged, drawableItemsFactory, featureManager, logger);

            VersionComparisonSidebarViewModel = new VersionComparisonSidebarViewModel()
            {
                Title = ObreLix.Properties.Resources.VersionCompareSidebar_Title
            };

            OnNavigateAwayFromPage = CloseFlyout;

            PrimaryStatementViewerViewModel.OnRotateDocumentPage = HandleRotatePrimaryDocumentPage;
            ReferenceStatementViewerViewModel.OnRotateDocumentPage = HandleRotateReferenceDocumentPage;
        }

        public void SetVersion(PRIBEVIOVersion version, PRIBEVIOVersion previousVersion, bool readonlyView = false)
        {
            // The editable state of the primary viewer and the flyouts follows the readonlyView
            // flag. The reference viewer is always read-only.
            isReadOnly = readonlyView;

            // The provider must receive the versions first, because the page sets read next come
            // from it.
            vcStatementPageProvider.SetVersion(version, previousVersion);

            PrimaryStatementViewerViewModel.DocumentByteStream = version.CurrentYearDocument.GetCachedStream();
            PrimaryStatementViewerViewModel.DrawablePages = vcStatementPageProvider.GetCurrentVersionPages();
            PrimaryStatementViewerViewModel.IsReadOnly = isReadOnly;
            PrimaryStatementViewerViewModel.TotalPages = version.CurrentYearDocument.GetNumPages();
            // Both viewers restart at page 1 for every new version pair.
            PrimaryStatementViewerViewModel.CurrentPage = 1;
            PrimaryStatementViewerViewModel.SearchingService = new SearchingService(version.CurrentYearDocument, logger);
            PrimaryStatementViewerViewModel.DrawableShapes = new List<IDrawableShape>();
            PrimaryStatementViewerViewModel.OnPrimaryClick = OnPrimaryClick;
            PrimaryStatementViewerViewModel.OnSecondaryClick = OnSecondaryClick;
            PrimaryStatementViewerViewModel.StatusString = version.CurrentYearDocument.DisplayName;

            PrimaryStatementViewerViewModel.Refresh();

            ReferenceStatementViewerViewModel.DocumentByteStream = previousVersion.CurrentYearDocument.GetCachedStream();
            ReferenceStatementViewerViewModel.DrawablePages = vcStatementPageProvider.GetReferenceVersionPages();
            ReferenceStatementViewerViewModel.IsReadOnly = true;
            ReferenceStatementViewerViewModel.TotalPages = previousVersion.CurrentYearDocument.GetNumPages();
            ReferenceStatementViewerViewModel.CurrentPage = 1;
            ReferenceStatementViewerViewModel.SearchingService = new SearchingService(previousVersion.CurrentYearDocument, logger);
            ReferenceStatementViewerViewModel.DrawableShapes = new List<IDrawableShape>();
            // The reference viewer stays in the loading state until OnComparisonCompleted. Until
            // then CalculateDocumentScrollPosition returns the default point, so scroll sync is
            // off in both directions.
            ReferenceStatementViewerViewModel.IsLoading = true;
            ReferenceStatementViewerViewModel.StatusString = string.Format(ObreLix.Properties.Resources.StatementViewer_DocumentName_Readonly, previousVersion.CurrentYearDocument.DisplayName);

            ReferenceStatementViewerViewModel.Refresh();

            SetupSidebarViewModel(previousVersion);

            // The versions are stored only after both viewers are set up. The comparison callback
            // and the scroll mapping read them from these fields.
            currentVersion = version;
            this.previousVersion = previousVersion;

            // The old source is cancelled first, so a comparison still running for the earlier
            // pair sees a cancelled token. The call is not awaited; its results arrive through
            // OnComparisonCompleted.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            documentComparisonService.CompareDocumentsAsync(version.CurrentYearDocument, previousVersion.CurrentYearDocument, cancellationTokenSource.Token, OnComparisonCompleted);
        }

        /// <summary>
        /// Cancels the current comparison. If OnComparisonCompleted still runs afterwards, it sees
        /// the cancelled source and returns without applying results.
        /// </summary>
        public void RequestDocumentComparisonCancellation()
        {
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Any open flyout is closed first, which writes its edits back, and so is the group
        /// flyout. In read-only mode the click stops after that, and so does a click on empty
        /// space. A primary click therefore only opens the flyout of an existing item; new comments
        /// come from OnSecondaryClick.
        /// </summary>
        public void OnPrimaryClick(StatementPoint statementPoint)
        {
            CloseFlyout();
            CloseGroupFlyout();
            TryRemoveSelection(statementPoint);

            if (isReadOnly)
            {
                return;
            }

            ReviewItem reviewItem = vcStatementPageProvider.GetReviewItem(statementPoint);

            if (reviewItem == null)
            {
                return;
            }

            TryRemoveSelection(statementPoint);

            TrySelectFindings(statementPoint, false);

            TryOpenFlyout(statementPoint);

            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OnPrimaryClick action."));
        }

        /// <summary>
        /// Without Ctrl held, the provider's Ctrl selection on the clicked page is cleared. A plain
        /// click then starts a fresh selection, while Ctrl-clicks add to the existing one.
        /// </summary>
        private void TryRemoveSelection(StatementPoint statementPoint)
        {
            if (!PrimaryStatementViewerViewModel.IsCtrlPressed())
            {
                vcStatementPageProvider.ClearCtrlSelectedItem(statementPoint.Page);
            }
        }

        /// <summary>
        /// Deletes the flyout's item and closes the flyout without going through CloseFlyout.
        /// ContextReviewItem and ContextFlyoutViewModel are nulled first, so nothing is written
        /// back, and text typed into a new-comment flyout is dropped. Deleting an item that began
        /// as an automatic suggestion is reported to the metric logger before removal.
        /// </summary>
        public void RemoveFlyoutContextItem()
        {
            if (ContextReviewItem != null)
            {
                if (ContextReviewItem.OriginalSuggestion)
                {
                    pribevioMetricLogger?.LogAutoTickmarkDeletedMetric(ContextReviewItem);
                }

                vcStatementPageProvider.RemoveReviewItem(ContextReviewItem);

                ContextReviewItem = null;
                PrimaryStatementViewerViewModel.Refresh();
            }

            ContextFlyoutViewModel = null;
            windowService.CloseFlyout();
            PrimaryStatementViewerViewModel.Refresh();

            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $RemoveFlyoutContextItem action."));
        }

        /// <summary>
        /// The page is set before selecting, so the viewer is on the item's page when it scrolls.
        /// Any exception is logged and not rethrown.
        /// </summary>
        public void ScrollToReviewItem(ReviewItem item)
        {
            try
            {
                PrimaryStatementViewerViewModel.CurrentPage = item.PageNumber;

                PrimaryStatementViewerViewModel.RemoveSelection();
                PrimaryStatementViewerViewModel.ScrollAndSelect(item);

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ScrollToReviewItem action"));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $ScrollToReviewItem", ex));
            }
        }

        /// <summary>
        /// Builds the custom-tickmark flyout for one item. The commands capture that item and read
        /// ContextFlyoutViewModel when they run, and OpenFlyout(ReviewItem, StatementPoint) creates
        /// that flyout right after this call.
        /// </summary>
        private void CreateCustomTickmarksFlyoutViewModel(ReviewItem item)
        {
            customTickmarksFlyoutViewModel = new CustomTickmarksFlyoutViewModel
            {
                AddCustomTickmark = new RelayCommand(() =>
                {
                    // Only the flyout window is closed here. ContextFlyoutViewModel and
                    // ContextReviewItem are kept, so no edit is committed before the dialog opens.
                    windowService.CloseFlyout();
                    var viewModel = new NewCustomTickmarkDialogViewModel(tickmarkStampService, item);
                    windowService.ShowDialogWindow<NewCustomTickmarkDialog>(viewModel, false);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed action to add custom tickmark status."));
                }),

                DeleteCustomTickmark = new RelayCommand<TickmarkStampInfo>((TickmarkStampInfo stamp) =>
                {
                    var viewModel = new MessageBoxWindowViewModel(string.Format(ObreLix.Properties.Resources.CustomTickmarks_DeleteTickmarks_Message, stamp.Name), false);

                    // The stamp is deleted only when the user confirms; the log entry is written
                    // either way.
                    bool result = windowService.ShowDialogWindow<MessageBoxWindow>(viewModel, false);

                    if (result)
                    {
                        tickmarkStampService.DeleteCustomStamp(stamp);
                        // After deletion, the context flyout falls back to the built-in Accepted
                        // or Declined stamp matching the deleted stamp's status. CloseFlyout then
                        // saves the item with that stamp.
                        SetSelectedTickmarkToDefault(stamp);
                        CloseFlyout();
                    }
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed action to delete custom tickmark status."));
                }),

                ChangeItemStatus = new RelayCommand<TickmarkStampInfo>((TickmarkStampInfo stamp) =>
                {
                    // The choice is copied into both flyouts, so the single-item flyout saves it
                    // on close. It is also recorded as recently used before the refreshed recent
                    // list is read back.
                    this.customTickmarksFlyoutViewModel.SelectedTickmark = stamp;
                    ContextFlyoutViewModel.SelectedTickmark = stamp;
                    tickmarkStampService.AddRecentlyUsedCustomTickmark(stamp);

                    ContextFlyoutViewModel.RecentlyUsedCustomTickmarks = tickmarkStampService.GetRecentlyUsedCustomTickmarks();
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed action to change custom tickmark status."));
                }),

                CustomTickmarks = tickmarkStampService.GetCustomStampsByType(item.Type),

                SelectedTickmark = tickmarkStampService.GetStampForTickmark(item)
            };
        }

        /// <summary>
        /// Called by whichever viewer scrolled. Each branch skips the source viewer and any viewer
        /// whose centre is already close to the reported point. SkipScrollPositionChanged is set on
        /// the target viewer before it is moved. The last-position field is written after the move,
        /// so the direction check inside compares the previously reported point with the new one.
        /// </summary>
        private void OnScrollPositionChanged(SyncStatementViewerViewModel source, StatementPoint statementPoint)
        {
            if (!ReferenceEquals(PrimaryStatementViewerViewModel, source) &&
                PrimaryStatementViewerViewModel.CenterStatementPoint.DiffersSignificantly(statementPoint))
            {
                PrimaryStatementViewerViewModel.SkipScrollPositionChanged = true;
                SetPrimaryScrollPosition(statementPoint);

                lastReferenceViewCenterPosition = statementPoint;
            }

            if (!ReferenceEquals(ReferenceStatementViewerViewModel, source) &&
                ReferenceStatementViewerViewModel.CenterStatementPoint.DiffersSignificantly(statementPoint))
            {
                ReferenceStatementViewerViewModel.SkipScrollPositionChanged = true;
                SetReferenceScrollPosition(statementPoint);

                lastPrimaryViewCenterPosition = statementPoint;
            }
        }

        /// <summary>
        /// Maps a primary-viewer point into the previous document and moves the reference viewer
        /// there. It stops when no versions are loaded, or when the mapped point is empty or has Y
        /// at or below zero, as while loading or after a mapping error. It also stops when the
        /// reference viewer is already near the target. Finally it stops when the target lies
        /// opposite to the user's scroll, for example a downward primary scroll whose mapped target
        /// is above the reference centre.
        /// </summary>
        private void SetReferenceScrollPosition(StatementPoint statementPoint)
        {
            if (currentVersion == null || previousVersion == null)
            {
                return;
            }

            StatementPoint target = CalculateDocumentScrollPosition(currentVersion.CurrentYearDocument, previousVersion.CurrentYearDocument, statementPoint);

            if (target.Equals(null) || target.Y <= 0)
            {
                return;
            }

            if (!ReferenceStatementViewerViewModel.CenterStatementPoint.DiffersSignificantly(target))
            {
                return;
            }

            bool isScrollingDown = IsScrollingDown(lastPrimaryViewCenterPosition, statementPoint);
            bool isMovementInTargetDirection = IsScrollingDown(ReferenceStatementViewerViewModel.CenterStatementPoint, target);

            if (isMovementInTargetDirection != isScrollingDown)
            {
                return;
            }

            ReferenceStatementViewerViewModel.CenterStatementPoint = target;
        }

        /// <summary>
        /// Mirror of SetReferenceScrollPosition for mapping reference points into the current
        /// document. The direction check starts from the reference viewer's last reported position.
        /// </summary>
        private void SetPrimaryScrollPosition(StatementPoint statementPoint)
        {
            StatementPoint target = CalculateDocumentScrollPosition(previousVersion.CurrentYearDocument, currentVersion.CurrentYearDocument, statementPoint);

            if (target.Equals(null) || target.Y <= 0)
            {
                return;
            }

            if (!PrimaryStatementViewerViewModel.CenterStatementPoint.DiffersSignificantly(target))
            {
                return;
            }

            bool isScrollingDown = IsScrollingDown(lastReferenceViewCenterPosition, statementPoint);
            bool isMovementInTargetDirection = IsScrollingDown(PrimaryStatementViewerViewModel.CenterStatementPoint, target);

            if (isScrollingDown != isMovementInTargetDirection)
            {
                return;
            }

            PrimaryStatementViewerViewModel.CenterStatementPoint = target;
        }

        /// <summary>
        /// A move counts as downward when the page number grows or, independently, when Y grows.
        /// Example: (page 2, Y 100) to (page 2, Y 300) is downward, and (page 4, Y 50) to (page 3,
        /// Y 50) is not.
        /// </summary>
        private bool IsScrollingDown(StatementPoint lastPosition, StatementPoint newPosition)
        {
            return lastPosition.Page < newPosition.Page || lastPosition.Y < newPosition.Y;
        }

        /// <summary>
        /// Asks the comparison service for the matching point in targetVersion. While the reference
        /// viewer is loading, the comparison results are not in yet, so the default point is
        /// returned and the callers treat it as no target.
        /// </summary>
        private StatementPoint CalculateDocumentScrollPosition(IPribevioDocument sourceVersion, IPribevioDocument targetVersion, StatementPoint statementPoint)
        {
            StatementPoint target;

            try
            {
                if (ReferenceStatementViewerViewModel.IsLoading)
                {
                    target = default;
                }
                else
                {
                    target = documentComparisonService.GetOldDocumentTarget(sourceVersion, targetVersion, statementPoint);
                }
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Can't calculate target scroll position", ex));

                // return an empty point on error to avoid a "loop" between primary and reference statement coordinate
                return default;
            }

            return target;
        }

        /// <summary>
        /// Runs when the comparison finishes. If the current token source was cancelled, the
        /// results are ignored and both viewers stay in the loading state. Otherwise each change
        /// goes to the current or the reference page set, depending on which stored document its
        /// location matches with ==. Loading then ends, which turns on scroll sync, and the
        /// scrollbar markers are read from the provider after the changes are added.
        /// </summary>
        private void OnComparisonCompleted(VersionComparisonResults comparisonResults)
        {
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // get old version changes for new version
            List<Change> primaryChanges = comparisonResults.Changes.Where(c => c.Location.Document == currentVersion.CurrentYearDocument).ToList();

            // get new version changes for old version
            List<Change> referenceChanges = comparisonResults.Changes.Where(c => c.Location.Document == previousVersion.CurrentYearDocument).ToList();

            vcStatementPageProvider.AddChangesToCurrentPages(primaryChanges);
            vcStatementPageProvider.AddChangesToReferencePages(referenceChanges);

            PrimaryStatementViewerViewModel.IsLoading = false;
            ReferenceStatementViewerViewModel.IsLoading = false;

            SetupScrollbarHighlights();
        }

        /// <summary>
        /// The sidebar is cleared, then filled from the version passed in, which SetVersion gives
        /// as the previous version. With null or no non-transferred tickmarks, only its text is set
        /// and the remove and select callbacks are not wired.
        /// </summary>
        private void SetupSidebarViewModel(PRIBEVIOVersion pribevioVersion)
        {
            VersionComparisonSidebarViewModel.Clear();

            if (pribevioVersion.NonTransferredTickmarks == null || !pribevioVersion.NonTransferredTickmarks.Any())
            {
                VersionComparisonSidebarViewModel.SetText();
                return;
            }

            foreach (var item in pribevioVersion.NonTransferredTickmarks)
            {
                VersionComparisonSidebarViewModel.AddNonTransferredItemReviewItem(item);
            }

            VersionComparisonSidebarViewModel.OnItemRemoved = OnNonTransferredItemRemoved;
            VersionComparisonSidebarViewModel.OnItemSelected = OnItemSelected;
            VersionComparisonSidebarViewModel.SetText();
        }

        /// <summary>
        /// Scrolls the reference viewer, not the primary one, to a sidebar item's target rectangle.
        /// A null item throws before the try block; any other failure is only logged.
        /// </summary>
        private void OnItemSelected(ReviewItem reviewItem)
        {
            if (reviewItem == null)
            {
                throw new NullReferenceException(nameof(reviewItem));
            }

            try
            {
                ReferenceStatementViewerViewModel.CurrentPage = reviewItem.PageNumber;
                ReferenceStatementViewerViewModel.ScrollAndSelect(new StatementPoint()
                {
                    Page = reviewItem.PageNumber,
                    X = reviewItem.TargetLocation.Left,
                    Y = reviewItem.TargetLocation.Top,
                    Width = reviewItem.TargetLocation.Width,
                    Height = reviewItem.TargetLocation.Height
                });

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OnItemSelected action"));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $OnItemSelected", ex));
            }
        }

        /// <summary>
        /// Forwards removal of one sidebar entry to the provider.
        /// </summary>
        private void OnNonTransferredItemRemoved(ReviewItem obj)
        {
            vcStatementPageProvider.RemoveNonTransferredItem(obj);
        }

        /// <summary>
        /// Scrollbar markers for each viewer come from the provider's current and previous page
        /// sets.
        /// </summary>
        private void SetupScrollbarHighlights()
        {
            PrimaryStatementViewerViewModel.ScrollbarDrawableShapes = vcStatementPageProvider.GetCurrentVersionScrollbar();
            ReferenceStatementViewerViewModel.ScrollbarDrawableShapes = vcStatementPageProvider.GetPreviousVersionScrollbar();
        }

        /// <summary>
        /// Statuses other than Accepted and Declined leave the flyout's selected stamp unchanged.
        /// </summary>
        private void SetSelectedTickmarkToDefault(TickmarkStampInfo stamp)
        {
            if (stamp.Status == ReviewStatus.Accepted)
            {
                ContextFlyoutViewModel.SelectedTickmark = ContextFlyoutViewModel.AcceptedStamp;
            }
            else if (stamp.Status == ReviewStatus.Declined)
            {
                ContextFlyoutViewModel.SelectedTickmark = ContextFlyoutViewModel.DeclinedStamp;
            }
        }

        /// <summary>
        /// Creates a comment item from the trimmed text at the flyout's page and viewer location. A
        /// null or empty comment creates nothing, so closing an untouched new-comment flyout leaves
        /// no item behind.
        /// </summary>
        private void AddCommentReviewItemFromFlyout(FlyoutViewModel flyoutViewModel)
        {
            if (string.IsNullOrEmpty(flyoutViewModel.Comment))
            {
                return;
            }

            ReviewItem item = vcStatementPageProvider.AddComment(flyoutViewModel.Comment.SafeTrim(), flyoutViewModel.FlyoutPosition.PageNumber, flyoutViewModel.FlyoutPosition.LocationOnViewer);
            PrimaryStatementViewerViewModel.Refresh();
            pribevioMetricLogger?.LogCommentPlaced(item);
        }

        /// <summary>
        /// Writes the flyout back to an existing item, replacing the comment only when the trimmed
        /// text differs. An item that is not a comment and has no stamp selected becomes a comment
        /// whose Text is the comment; otherwise the stamp decides the status. Both paths save
        /// through the provider, refresh the viewer and log a change metric, even when nothing
        /// changed.
        /// </summary>
        private void UpdateReviewItemFromFlyout(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel)
        {
            if (flyoutViewModel.Comment.SafeTrim() != reviewItem.Comment)
            {
                reviewItem.Comment = flyoutViewModel.Comment.SafeTrim();
            }

            if (reviewItem.Status != ReviewStatus.Comment && flyoutViewModel.SelectedTickmark == null)
            {
                reviewItem.Status = ReviewStatus.Comment;
                reviewItem.Text = flyoutViewModel.Comment.SafeTrim();
                UpdateReviewItem(reviewItem);
                pribevioMetricLogger.LogAutoTickmarkChangedMetric(reviewItem);
                return;
            }

            reviewItem.Status = UpdateReviewItemTickmarkStampInformation(reviewItem, flyoutViewModel.Orientation, flyoutViewModel.SelectedTickmark);
            UpdateReviewItem(reviewItem);
            pribevioMetricLogger.LogAutoTickmarkChangedMetric(reviewItem);
        }

        /// <summary>
        /// Saves one item and redraws the primary viewer in a single step.
        /// </summary>
        private void UpdateReviewItem(ReviewItem reviewItem)
        {
            vcStatementPageProvider.UpdateReviewItem(reviewItem);
            PrimaryStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// Copies stamp details onto the item and returns its new status. A comment the user
        /// placed, not an original suggestion, keeps its status and is left untouched. Otherwise
        /// the orientation is copied. In all four stamp combinations, a custom stamp sets both
        /// CustomText and Text to the stamp text, while a built-in stamp clears CustomText and sets
        /// Text. The returned status is the stamp's own: a stamp with Declined status makes the
        /// item Declined.
        /// </summary>
        private ReviewStatus UpdateReviewItemTickmarkStampInformation(ReviewItem reviewItem, ReviewOrientation orientation, TickmarkStampInfo selectedTickmark)
        {
            if (reviewItem.Status == ReviewStatus.Comment && !reviewItem.OriginalSuggestion)
            {
                return reviewItem.Status;
            }

            if (reviewItem.Orientation != orientation)
            {
                reviewItem.Orientation = orientation;
            }

            if (!tickmarkStampService.IsCustomTickmark(selectedTickmark) && !tickmarkStampService.IsDefaultTickmark(reviewItem))
            {
                reviewItem.CustomText = null;
                reviewItem.Text = selectedTickmark.Text;
            }

            if (tickmarkStampService.IsCustomTickmark(selectedTickmark) && !tickmarkStampService.IsDefaultTickmark(reviewItem))
            {
                reviewItem.CustomText = selectedTickmark.Text;
                reviewItem.Text = selectedTickmark.Text;
            }

            if (tickmarkStampService.IsCustomTickmark(selectedTickmark) && tickmarkStampService.IsDefaultTickmark(reviewItem))
            {
                reviewItem.CustomText = selectedTickmark.Text;
                reviewItem.Text = selectedTickmark.Text;
            }

            if (!tickmarkStampService.IsCustomTickmark(selectedTickmark) && tickmarkStampService.IsDefaultTickmark(reviewItem))
            {
                reviewItem.CustomText = null;
                reviewItem.Text = selectedTickmark.Text;
            }

            return selectedTickmark.Status;
        }

        /// <summary>
        /// The viewers call these methods, and they read the outer action at call time.
        /// OnRotatePrimaryDocumentPage and OnRotateReferenceDocumentPage can therefore be set or
        /// replaced after construction.
        /// </summary>
        private void HandleRotateReferenceDocumentPage(int pageNumber, int angle)
        {
            OnRotateReferenceDocumentPage?.Invoke(pageNumber, angle);
        }

        private void HandleRotatePrimaryDocumentPage(int pageNumber, int angle)
        {
            OnRotatePrimaryDocumentPage?.Invoke(pageNumber, angle);
        }

        /// <summary>
        /// Unlike OnPrimaryClick, this has no read-only or existing-item check, so it can open a
        /// new-comment flyout on empty space. In read-only mode, the flyout itself receives the
        /// read-only flag.
        /// </summary>
        private void OnSecondaryClick(StatementPoint statementPoint)
        {
            CloseFlyout();
            CloseGroupFlyout();
            TryRemoveSelection(statementPoint);

            TrySelectFindings(statementPoint, false);

            TryOpenFlyout(statementPoint);
        }

        /// <summary>
        /// Opens a flyout for a new comment at the point. Because no context item is set,
        /// CloseFlyout will add a comment from it.
        /// </summary>
        private void OpenFlyout(StatementPoint statementPoint)
        {
            ContextReviewItem = null;
            CreateContextFlyout(statementPoint, null);
            windowService.OpenFlyout(ContextFlyoutViewModel);
        }

        /// <summary>
        /// Commits the open flyout unless Ctrl is held: an existing item is updated, otherwise a
        /// new comment is added from the flyout text. With Ctrl held, nothing is written, and the
        /// flyout state below is cleared in every case.
        /// </summary>
        private void CloseFlyout()
        {
            if (ContextReviewItem != null && !primaryStatementViewerViewModel.IsCtrlPressed())
            {
                UpdateReviewItemFromFlyout(ContextReviewItem, ContextFlyoutViewModel);
            }
            else if (ContextFlyoutViewModel != null && !primaryStatementViewerViewModel.IsCtrlPressed())
            {
                AddCommentReviewItemFromFlyout(ContextFlyoutViewModel);
            }

            ContextFlyoutViewModel = null;
            ContextReviewItem = null;
            windowService.CloseFlyout();
        }

        /// <summary>
        /// ContextReviewItem and the custom-tickmark flyout must be set before CreateContextFlyout.
        /// Its OpenCustomTickmarks command uses that flyout, and CloseFlyout later reads
        /// ContextReviewItem.
        /// </summary>
        private void OpenFlyout(ReviewItem reviewItem, StatementPoint statementPoint)
        {
            ContextReviewItem = reviewItem;
            CreateCustomTickmarksFlyoutViewModel(reviewItem);
            CreateContextFlyout(statementPoint, reviewItem);
            windowService.OpenFlyout(ContextFlyoutViewModel);
        }

        /// <summary>
        /// Opens one flyout for editing several selected items together. It is skipped when the
        /// selection is empty, mixes types, starts with a SKIP item, or contains a comment. The
        /// stamp and orientation it shows are the summaries from GetSelectedItemsStatus and
        /// GetSelectedItemsOrientation.
        /// </summary>
        private void OpenGroupFlyout()
        {
            ReviewStatus selectedStamp = GetSelectedItemsStatus();
            ReviewOrientation orientation = GetSelectedItemsOrientation();

            ReviewType? type = TryGetSelectedItemsType();

            if (type == null || selectedStamp == ReviewStatus.Comment)
            {
                return;
            }

            contextGroupFlyoutViewModel = new GroupFlyoutViewModel(tickmarkStampService, selectedStamp, type.Value, orientation, logger)
            {
                CloseWindow = new RelayCommand(() => { windowService.CloseGroupFlyout(); }),
                RemoveAll = RemoveSelectedTickmarksCommand,
            };

            windowService.OpenGroupFlyout(contextGroupFlyoutViewModel);
        }

        /// <summary>
        /// Applies the group flyout's choices to the selected items only when it reports an update.
        /// It then clears the viewer selection and SelectedReviewItems. With no group flyout open,
        /// it does nothing, and the selection is left as it is.
        /// </summary>
        private void CloseGroupFlyout()
        {
            if (contextGroupFlyoutViewModel is null)
            {
                return;
            }

            if (contextGroupFlyoutViewModel.IsUpdated)
            {
                UpdateReviewItemList(SelectedReviewItems.ToList(), contextGroupFlyoutViewModel);
            }

            contextGroupFlyoutViewModel = null;
            windowService.CloseGroupFlyout();
            PrimaryStatementViewerViewModel.RemoveSelection();
            SelectedReviewItems = new List<ReviewItem>();
        }

        /// <summary>
        /// Returns the one type shared by all selected items. Example: two items of the same type
        /// give that type; adding one of another type gives null.
        /// </summary>
        private ReviewType? TryGetSelectedItemsType()
        {
            if (!SelectedReviewItems.Any())
            {
                return null;
            }

            ReviewType? assumedGroupType = SelectedReviewItems?.First()?.Type;

            if (assumedGroupType == null || assumedGroupType == ReviewType.SKIP)
            {
                return null;
            }

            foreach (ReviewItem item in SelectedReviewItems)
            {
                if (item.Type != assumedGroupType)
                {
                    return null;
                }
            }

            return assumedGroupType;
        }

        /// <summary>
        /// Reduces the selection to one status. Any comment gives Comment, and Accepted and
        /// Declined together give UND. When Accepted items exist and none is Declined, the second
        /// check is met by an Accepted item, so Accepted is returned. Everything else, including an
        /// empty selection or only Declined items, gives Declined. Example: {Accepted, Accepted}
        /// gives Accepted and {Accepted, Declined} gives UND.
        /// </summary>
        private ReviewStatus GetSelectedItemsStatus()
        {
            if (SelectedReviewItems.Any(finding => finding.Status == ReviewStatus.Comment))
            {
                return ReviewStatus.Comment;
            }

            if (SelectedReviewItems.Any(finding => finding.Status == ReviewStatus.Accepted))
            {
                if (SelectedReviewItems.Any(finding => finding.Status == ReviewStatus.Declined))
                {
                    return ReviewStatus.UND;
                }
            }

            if (SelectedReviewItems.Any(finding => finding.Status == ReviewStatus.Accepted))
            {
                if (SelectedReviewItems.Any(finding => finding.Status != ReviewStatus.Declined))
                {
                    return ReviewStatus.Accepted;
                }
            }

            return ReviewStatus.Declined;
        }

        /// <summary>
        /// Internal-consistency items get an IcFlyoutViewModel; every other item, and a new
        /// comment, get a plain FlyoutViewModel. The position's coordinates are converted to float
        /// for the flyout location.
        /// </summary>
        private void CreateContextFlyout(StatementPoint position, ReviewItem reviewItem)
        {
            if (reviewItem != null && reviewItem.Type == ReviewType.InternalConsistency)
            {
                ContextFlyoutViewModel = new IcFlyoutViewModel(reviewItem, tickmarkStampService, new FlyoutLocation(position.Page, new PointF((float)position.X, (float)position.Y)), logger, isReadOnly, true);
            }
            else
            {
                ContextFlyoutViewModel = new FlyoutViewModel(reviewItem, tickmarkStampService, new FlyoutLocation(position.Page, new PointF((float)position.X, (float)position.Y)), logger, isReadOnly);
            }

            ContextFlyoutViewModel.Remove = new RelayCommand(RemoveFlyoutContextItem);
            // The comment key-down handler closes through CloseFlyout, so the typed text is
            // committed like any other close.
            ContextFlyoutViewModel.KeyDownCommentHandler = new RelayCommand(CloseFlyout);
            ContextFlyoutViewModel.OpenCustomTickmarks = new RelayCommand(() =>
            {
                // The custom flyout is set to the context flyout's current stamp before it opens.
                this.customTickmarksFlyoutViewModel.SelectedTickmark = ContextFlyoutViewModel.SelectedTickmark;
                windowService.OpenCustomTickmarkFlyout(customTickmarksFlyoutViewModel);
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OpenCustomTickmarks action."));
            });
        }

        /// <summary>
        /// Runs in two modes. With selectionInProgress, as in a drag selection from the primary
        /// viewer, open flyouts are closed and committed first and the provider's current selection
        /// on the page is read; a non-empty result opens a flyout at the first item. Without it,
        /// the item under the point, or else the item whose target is at the point, becomes the
        /// selection. In both modes SelectedReviewItems is replaced and the viewer refreshed, and
        /// the result tells whether any item was found.
        /// </summary>
        public bool TrySelectFindings(StatementPoint statementPoint, bool selectionInProgress = false)
        {
            if (selectionInProgress)
            {
                CloseFlyout();
                CloseGroupFlyout();
            }

            IEnumerable<ReviewItem> reviewItems = new List<ReviewItem>();
            ReviewItem reviewItem = vcStatementPageProvider.GetReviewItem(statementPoint);

            if (reviewItem == null)
            {
                reviewItem = vcStatementPageProvider.GetReviewItemFromTarget(statementPoint);
            }

            if (selectionInProgress)
            {
                vcStatementPageProvider.TryGetSelectedReviewItems(statementPoint.Page, out reviewItems);
            }
            else
            {
                vcStatementPageProvider.TrySetSelectedReviewItems(statementPoint.Page, reviewItem, out reviewItems);
            }

            SelectedReviewItems = reviewItems;

            bool tickmarksAreFound = reviewItems.Any();

            if (tickmarksAreFound && selectionInProgress)
            {
                OnFindingsClickDragSelected(reviewItems);
            }

            primaryStatementViewerViewModel.Refresh();
            return tickmarksAreFound;
        }

        /// <summary>
        /// Picks where a flyout anchors for an item: its tickmark rectangle when set, otherwise the
        /// target rectangle. A user-placed comment with no target rectangle uses the corners of its
        /// Snip target instead. Example: X1 10, X2 60, Y1 20, Y2 50 gives X 10, Y 20, Width 50 and
        /// Height 30.
        /// </summary>
        public StatementPoint GetReviewItemLocation(ReviewItem reviewItem)
        {
            if (reviewItem.TickmarkLocation != default)
            {
                return new StatementPoint()
                {
                    Page = reviewItem.PageNumber,
                    X = reviewItem.TickmarkLocation.X,
                    Y = reviewItem.TickmarkLocation.Y,
                    Width = reviewItem.TickmarkLocation.Width,
                    Height = reviewItem.TickmarkLocation.Height
                };
            }
            else
            {
                if (!reviewItem.OriginalSuggestion && reviewItem.OriginalStatus == ReviewStatus.Comment && reviewItem.TargetLocation == default)
                {
                    return new StatementPoint()
                    {
                        Page = reviewItem.PageNumber,
                        X = ((Snip)reviewItem.Target).X1,
                        Y = ((Snip)reviewItem.Target).Y1,
                        Width = ((Snip)reviewItem.Target).X2 - ((Snip)reviewItem.Target).X1,
                        Height = ((Snip)reviewItem.Target).Y2 - ((Snip)reviewItem.Target).Y1
                    };
                }
                else
                {
                    return new StatementPoint()
                    {
                        Page = reviewItem.PageNumber,
                        X = reviewItem.TargetLocation.X,
                        Y = reviewItem.TargetLocation.Y,
                        Width = reviewItem.TargetLocation.Width,
                        Height = reviewItem.TargetLocation.Height
                    };
                }
            }
        }

        /// <summary>
        /// Called only after TrySelectFindings found items, so the list has a first element.
        /// </summary>
        private void OnFindingsClickDragSelected(IEnumerable<ReviewItem> selectedFindings)
        {
            TryOpenFlyout(GetReviewItemLocation(selectedFindings.First()));
        }

        /// <summary>
        /// Returns an empty list when the provider reports no selection on that page.
        /// </summary>
        private List<ReviewItem> GetSelectedTickmarks(StatementPoint statementPoint)
        {
            IEnumerable<ReviewItem> selectedReviewItems;

            if (vcStatementPageProvider.TryGetSelectedReviewItems(statementPoint.Page, out selectedReviewItems))
            {
                return selectedReviewItems.ToList();
            }

            return new List<ReviewItem>();
        }

        /// <summary>
        /// Picks the flyout from the page's selection. No item opens a new-comment flyout, and
        /// several open the group flyout when the page is editable. One item, or several in
        /// read-only mode, open the single-item flyout for the first item; for example, three items
        /// selected in read-only mode open the flyout for the first of them.
        /// </summary>
        private void TryOpenFlyout(StatementPoint statementPoint)
        {
            List<ReviewItem> selectedTickmarks = GetSelectedTickmarks(statementPoint);

            if (selectedTickmarks.Count == 0)
            {
                OpenFlyout(statementPoint);
            }
            else if (selectedTickmarks.Count > 1 && !isReadOnly)
            {
                OpenGroupFlyout();
            }
            else
            {
                OpenFlyout(selectedTickmarks.First(), statementPoint);
            }
        }

        /// <summary>
        /// Returns an orientation only when every selected item shares it; any mix, and an all-Down
        /// selection, give Down. An empty selection passes the first check, since 0 equals 0, and
        /// gives Up.
        /// </summary>
        private ReviewOrientation GetSelectedItemsOrientation()
        {
            if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.Up) == SelectedReviewItems.Count())
            {
                return ReviewOrientation.Up;
            }

            if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.Right) == SelectedReviewItems.Count())
            {
                return ReviewOrientation.Right;
            }

            if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.Left) == SelectedReviewItems.Count())
            {
                return ReviewOrientation.Left;
            }

            if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.None) == SelectedReviewItems.Count())
            {
                return ReviewOrientation.None;
            }

            return ReviewOrientation.Down;
        }

        /// <summary>
        /// Applies the group flyout to the selection in one batch, skipping comments. For the other
        /// items, a differing stamp text replaces both Text and CustomText. Status changes only
        /// when an item moves into or out of Declined, the only changes TryGetNewReviewStatus
        /// reports. Every changed item goes to the provider in a single UpdateReviewItems call, and
        /// then the viewer redraws.
        /// </summary>
        private void UpdateReviewItemList(List<ReviewItem> reviewItems, GroupFlyoutViewModel flyoutViewModel)
        {
            List<ReviewItem> correctItems = new List<ReviewItem>();
            List<ReviewItem> incorrectItems = new List<ReviewItem>();
            List<ReviewItem> changedItems = new List<ReviewItem>();

            foreach (ReviewItem reviewItem in reviewItems)
            {
                if (reviewItem.Status != ReviewStatus.Comment)
                {
                    bool reviewStatusChanged = TryGetNewReviewStatus(reviewItem, flyoutViewModel, out ReviewStatus newReviewStatus);
                    bool orientationChanged = TryGetNewOrientation(reviewItem, flyoutViewModel, out ReviewOrientation newOrientation);
                    bool stampTextChanged = TryGetNewStampText(reviewItem, flyoutViewModel, out string newStampText);

                    if (reviewStatusChanged || orientationChanged || stampTextChanged)
                    {
                        if (stampTextChanged)
                        {
                            reviewItem.Text = newStampText;
                            reviewItem.CustomText = newStampText;
                        }

                        if (reviewStatusChanged && reviewItem.Status == ReviewStatus.Declined && newReviewStatus != ReviewStatus.Declined)
                        {
                            correctItems.Add(reviewItem);
                            reviewItem.Status = newReviewStatus;
                        }
                        else if (reviewStatusChanged && reviewItem.Status != ReviewStatus.Declined && newReviewStatus == ReviewStatus.Declined)
                        {
                            reviewItem.Status = newReviewStatus;
                            incorrectItems.Add(reviewItem);
                        }

                        if (orientationChanged)
                        {
                            reviewItem.Orientation = newOrientation;
                        }

                        changedItems.Add(reviewItem);
                    }
                }
            }

            vcStatementPageProvider.UpdateReviewItems(changedItems);

            PrimaryStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// IncorrectSelected turns Accepted items into Declined, and CorrectSelected turns Declined
        /// items into Accepted. Items in any other status, or with neither option set, report no
        /// change, and the out value UND only fills the parameter.
        /// </summary>
        private bool TryGetNewReviewStatus(ReviewItem reviewItem, GroupFlyoutViewModel groupFlyoutViewModel, out ReviewStatus newReviewStatus)
        {
            if (groupFlyoutViewModel.IncorrectSelected && reviewItem.Status == ReviewStatus.Accepted)
            {
                newReviewStatus = ReviewStatus.Declined;
                return true;
            }
            else if (groupFlyoutViewModel.CorrectSelected && reviewItem.Status == ReviewStatus.Declined)
            {
                newReviewStatus = ReviewStatus.Accepted;
                return true;
            }

            newReviewStatus = ReviewStatus.UND;
            return false;
        }

        private bool TryGetNewOrientation(ReviewItem reviewItem, GroupFlyoutViewModel groupFlyoutViewModel, out ReviewOrientation newOrientation)
        {
            newOrientation = ReviewOrientation.Down;
            return false;
        }

        /// <summary>
        /// Reports a change whenever the item's Text differs from the group's stamp text. The empty
        /// out value only fills the parameter when false is returned.
        /// </summary>
        private bool TryGetNewStampText(ReviewItem reviewItem, GroupFlyoutViewModel groupFlyoutViewModel, out string newStampText)
        {
            if (reviewItem.Text != groupFlyoutViewModel.StampText)
            {
                newStampText = groupFlyoutViewModel.StampText;
                return true;
            }

            newStampText = string.Empty;
            return false;
        }

        /// <summary>
        /// Deletes every selected item through the provider and closes the group flyout window
        /// directly, not through CloseGroupFlyout, so the flyout's pending choices are not applied.
        /// With Ctrl held, the Ctrl selection on the page at the viewer's centre is cleared too.
        /// RecalculateTickmarks is set before the final Refresh, and any exception is logged, not
        /// rethrown.
        /// </summary>
        private void RemoveSelectedReviewItems()
        {
            try
            {
                RemoveReviewItems(SelectedReviewItems.ToList());

                windowService.CloseGroupFlyout();
                SelectedReviewItems = new List<ReviewItem>();

                if (PrimaryStatementViewerViewModel.IsCtrlPressed())
                {
                    vcStatementPageProvider.ClearCtrlSelectedItem(PrimaryStatementViewerViewModel.CenterStatementPoint.Page);
                }

                PrimaryStatementViewerViewModel.RemoveSelection();

                PrimaryStatementViewerViewModel.RecalculateTickmarks = true;

                PrimaryStatementViewerViewModel.Refresh();

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $RemoveSelectedReviewItems action."));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $RemoveSelectedReviewItems", ex));
            }
        }

        /// <summary>
        /// Hands the whole list to the provider in one call.
        /// </summary>
        private void RemoveReviewItems(List<ReviewItem> reviewItems)
        {
            vcStatementPageProvider.RemoveReviewItems(reviewItems);
        }
    }
}
