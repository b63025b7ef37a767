/*
 * Drives a statement review page: clicks on the primary statement viewer become selections,
 * flyouts, applied suggestions, and created, edited or removed review items. Each change is kept
 * in step across three places: the statement page service as the store, the review sidebar (which
 * lists only Declined findings and Declined suggestions), and the viewer, which is refreshed
 * afterwards. SetVersion has to run before any click, since it loads the store, the document and
 * the sidebar. Opening a flyout records FlyoutContextItem, and closing it through CloseFlyout or
 * CloseGroupFlyout first writes the flyout's edits back. Subclasses supply the review type, the
 * sidebar title and the context flyout model.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo;
using QualeZo.Extensions;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Services;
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
using System.Windows.Input;

namespace ObreLix.ViewModels.TestPages
{
    public abstract class BaseTestPageViewModel : ObservableObject, ITestPageActionHandler
    {
        #region Fields

        protected readonly IWindowService windowService;

        protected readonly IStatementPageService statementPageService;

        protected readonly ITickmarkStampService tickmarkStampService;

        protected readonly ILogger logger;

        protected readonly IFSSMetricLogger pribevioMetricLogger;

        protected readonly IFeatureManager featureManager;

        private PrimaryStatementViewerViewModel primaryStatementViewerViewModel;

        private ReviewSidebarViewModel reviewSidebarViewModel;

        private IRelayCommand jumpToPage;

        private JumpToPagePopupViewModel jumpToPagePopupViewModel;

        private IRelayCommand removeSelectedTickmarksCommand;

        /// <summary>
        /// Read by the three bulk apply handlers, which refuse to run when it is false; set from
        /// the constructor.
        /// </summary>
        protected bool IsAutomationEnabled;

        /// <summary>
        /// Set by SetVersion and SetupReviewSidebarViewModelForVersion. When true, PrimaryClick
        /// never applies suggestions, the bulk and page apply handlers refuse to run, and a
        /// multi-item selection opens a single-item flyout instead of the group flyout.
        /// </summary>
        protected bool IsReadOnly;

        #endregion

        #region Properties

        /// <summary>
        /// Copied into the sidebar's OnFindingsChanged when the sidebar is built, so it must be
        /// assigned before SetVersion; a later assignment does not reach the current sidebar.
        /// </summary>
        public Action OnReviewItemsChanged { get; set; }

        /// <summary>
        /// The constructor subscribes CloseFlyout and then CloseGroupFlyout, so invoking this
        /// writes back pending flyout edits. Assigning with = instead of += drops those handlers.
        /// </summary>
        public Action OnNavigateAwayFromPage { get; set; }

        /// <summary>
        /// Raised with page number and angle whenever the viewer reports a page rotation; while
        /// null, rotations go nowhere.
        /// </summary>
        public Action<int, int> OnRotatePrimaryDocumentPage { get; set; }

        public PrimaryStatementViewerViewModel PrimaryStatementViewerViewModel
        {
            get { return primaryStatementViewerViewModel; }
            set { SetProperty(ref primaryStatementViewerViewModel, value); }
        }

        public ReviewSidebarViewModel ReviewSidebarViewModel
        {
            get { return reviewSidebarViewModel; }
            set { SetProperty(ref reviewSidebarViewModel, value); }
        }

        /// <summary>
        /// Created on first use. The command parameter is ignored; ApplyToPage executes it with
        /// null when nothing was applied on the current page.
        /// </summary>
        public IRelayCommand JumpToPage
        {
            get
            {
                return jumpToPage ??= new RelayCommand<RelayCommand>(NavigateToFirstSuggestion);
            }
        }

        public JumpToPagePopupViewModel JumpToPagePopupViewModel
        {
            get
            {
                return jumpToPagePopupViewModel;
            }
            set
            {
                SetProperty(ref jumpToPagePopupViewModel, value);
            }
        }

        /// <summary>
        /// Result of the last TrySelectFindings call. The group flyout's status and orientation,
        /// group updates and bulk removal all read it. It is reset to an empty list after bulk
        /// removal and when the group flyout closes.
        /// </summary>
        public IEnumerable<ReviewItem> SelectedReviewItems { get; set; }

        /// <summary>
        /// Created on first use and handed to each group flyout as its RemoveAll command; the
        /// setter allows replacing it.
        /// </summary>
        public IRelayCommand RemoveSelectedTickmarksCommand
        {
            get => removeSelectedTickmarksCommand ??= new RelayCommand(RemoveSelectedReviewItems);
            set => removeSelectedTickmarksCommand = value;
        }

        /// <summary>
        /// Rebuilt whenever a flyout opens for a non-comment item; its commands capture that item.
        /// </summary>
        protected CustomTickmarksFlyoutViewModel customTickmarksFlyoutViewModel { get; set; }

        /// <summary>
        /// Non-null only from OpenGroupFlyout until CloseGroupFlyout, which treats null as nothing
        /// to close.
        /// </summary>
        protected GroupFlyoutViewModel contextGroupFlyoutViewModel { get; set; }

        /// <summary>
        /// The item the open context flyout edits; null means the flyout was opened on empty space.
        /// SaveFlyoutContext picks its save path from the runtime type of this value, so it has to
        /// stay set until the flyout is closed.
        /// </summary>
        public virtual ReviewItem FlyoutContextItem { get; set; }

        /// <summary>
        /// Compared with ExecuteEditCalculation by TrySetIndexAsSelected and UpdateFindingSidebar;
        /// nothing in this class assigns it.
        /// </summary>
        protected EventType currentEvent;

        protected PRIBEVIOVersion pribevioVersion;

        #endregion

        /// <summary>
        /// Stores the services, then builds the viewer model and routes every viewer event to a
        /// handler in this class, so store changes made from the viewer go through these handlers.
        /// </summary>
        protected BaseTestPageViewModel(IWindowService _windowService, IStatementPageService _statementPageService, ITickmarkStampService _tickmarkStampService, IDrawableItemsFactory drawableItemsFactory, bool _automationEnabled, IFeatureManager _featureManager, IFSSMetricLogger _pribevioMetricLogger, ILogger _logger)
        {
            windowService = _windowService;
            statementPageService = _statementPageService;
            tickmarkStampService = _tickmarkStampService;
            IsAutomationEnabled = _automationEnabled;
            logger = _logger;
            pribevioMetricLogger = _pribevioMetricLogger;
            featureManager = _featureManager;

            PrimaryStatementViewerViewModel = new PrimaryStatementViewerViewModel(_automationEnabled, drawableItemsFactory, featureManager, _logger)
            {
                OnPrimaryClick = PrimaryClick,
                OnSecondaryClick = SecondaryClick,
                OnSelectingFindings = TrySelectFindings,
                OnApplyToPage = ApplyToPage,
                OnApplyAllTickmarks = OnApplyAllTickmarks,
                OnApplyCorrectSuggestions = OnApplyCorrectSuggestions,
                OnApplyDeclinedSuggestions = OnApplyDeclinedSuggestions,
                OnOpenFlyoutNextToReviewItem = OpenFlyoutNextToReviewItem,
            };

            // Subscription order matters: the context flyout is saved and closed before the group
            // flyout applies its changes.
            OnNavigateAwayFromPage += CloseFlyout;
            OnNavigateAwayFromPage += CloseGroupFlyout;

            PrimaryStatementViewerViewModel.OnRotateDocumentPage = HandleRotateDocumentPage;
        }

        #region Review item Actions

        /// <summary>
        /// Keeps the sidebar in step after the item's status was changed. The flag is true when the
        /// item is not a comment and is already listed. A listed item that is now Accepted is
        /// removed, and an unlisted item that is now Declined is added. Example: a listed finding
        /// switched to Accepted is dropped. The item is then persisted and redrawn. The sidebar
        /// field is used without a null check, so SetVersion must have run.
        /// </summary>
        public virtual void RefreshTickmark(ReviewItem reviewItem)
        {
            var reviewItemNeedsToBeAdded =
                reviewItem.Status != ReviewStatus.Comment &&
                reviewSidebarViewModel.ContainsFinding(reviewItem);

            if (reviewItemNeedsToBeAdded && reviewItem.Status == ReviewStatus.Accepted)
                reviewSidebarViewModel.RemoveFinding(reviewItem);
            else if (!reviewItemNeedsToBeAdded && reviewItem.Status == ReviewStatus.Declined) reviewSidebarViewModel.AddFinding(reviewItem);

            statementPageService.UpdateReviewItem(reviewItem);
            PrimaryStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// When the removed item was a sidebar finding, the suggestion it was applied from, if the
        /// store returns one, goes back into the sidebar. That lookup runs before the store
        /// removal. Exceptions are logged and swallowed, so a failed removal shows no error to the
        /// user.
        /// </summary>
        public virtual void RemoveTickmark(ReviewItem reviewItem)
        {
            try
            {
                if (reviewSidebarViewModel != null && reviewSidebarViewModel.ContainsFinding(reviewItem))
                {
                    reviewSidebarViewModel.RemoveFinding(reviewItem);
                    ReviewItemSuggestion suggestion = statementPageService.GetAppliedSuggestion(reviewItem);
                    if (suggestion != null) reviewSidebarViewModel.AddSuggestion(suggestion);
                }

                statementPageService.RemoveReviewItem(reviewItem);
                PrimaryStatementViewerViewModel.Refresh();
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $RemoveTickmark", ex));
            }
        }

        /// <summary>
        /// Switches the viewer into or out of calculation mode. The selection is cleared before the
        /// calculator callbacks are swapped in. The viewer's CurrentEvent is set to
        /// CalculatorSelection whether the calculator opens or closes.
        /// </summary>
        public void SetCalculationMode(bool openCalculator, Action<List<string>> addOperands, Action onClearCalculator, Action<System.Windows.Input.Key, bool> updateKeys)
        {
            PrimaryStatementViewerViewModel.SetCalculationMode(openCalculator);
            PrimaryStatementViewerViewModel.ClearSelection();

            PrimaryStatementViewerViewModel.OnUpdateCalculator = addOperands;
            PrimaryStatementViewerViewModel.OnClearCalculator = onClearCalculator;
            PrimaryStatementViewerViewModel.OnUpdateCalculatorKeys = updateKeys;
            PrimaryStatementViewerViewModel.CurrentEvent = EventType.CalculatorSelection;
        }

        /// <summary>
        /// Loads a version, and the order is required. The store is initialized first because
        /// DrawablePages is read from it. Then the document goes to the viewer, the sidebar is
        /// rebuilt from the store, and the scrollbar highlights are computed. A null version throws
        /// ArgumentNullException before anything changes.
        /// </summary>
        public virtual void SetVersion(PRIBEVIOVersion version, bool readonlyView)
        {
            pribevioVersion = version ?? throw new ArgumentNullException(nameof(pribevioVersion));
            IsReadOnly = readonlyView;
            statementPageService.Initialize(pribevioVersion);
            var drawablePages = statementPageService.DrawablePages;
            SetPribevioDocument(pribevioVersion.CurrentYearDocument, drawablePages, readonlyView);
            SetupReviewSidebarViewModelForVersion(readonlyView);
            SetupScrollbarHighlights();
            PrimaryStatementViewerViewModel?.Refresh();
        }

        #endregion

        #region Context flyout

        private bool IsFlyoutOpen()
        {
            return windowService.FlyoutIsOpen;
        }

        /// <summary>
        /// An existing review item at the point wins. Otherwise, if an indexed value lies there, a
        /// new suggestion of this page's ReviewType is built from it, and the flyout opens on that
        /// suggestion; saving then goes through ApplySuggestionFromFlyout. With neither, nothing
        /// opens.
        /// </summary>
        protected void OpenFlyoutForIndex(StatementPoint statementPoint)
        {
            var reviewItemUnderCursor = statementPageService.GetReviewItem(statementPoint);
            if (reviewItemUnderCursor != null)
            {
                OpenFlyout(reviewItemUnderCursor, statementPoint);
            }
            else
            {
                var indexedValue = statementPageService.GetIndexedValue(statementPoint);
                if (indexedValue != null)
                {
                    var suggestion = statementPageService.CreateReviewItemSuggestionFromIndex(indexedValue, ReviewType);

                    OpenFlyout(suggestion, statementPoint);
                }
            }
        }

        /// <summary>
        /// Used when building suggestions from indexes, filtering custom stamps, wording the bulk
        /// messages and creating the sidebar.
        /// </summary>
        protected abstract ReviewType ReviewType { get; }

        protected abstract string ReviewSidebarTitle { get; }

        /// <summary>
        /// Returns the current context flyout model, which may be null; SaveFlyoutContext checks
        /// for that.
        /// </summary>
        protected abstract FlyoutViewModel GetContextFlyoutViewModel();

        /// <summary>
        /// Called with a null item for a flyout on empty space.
        /// </summary>
        protected abstract void CreateContextFlyout(StatementPoint position, ReviewItem contextItem);

        protected abstract void RemoveContextFlyoutViewModel();

        /// <summary>
        /// Resolves a left click by precedence: an existing review item first, then on read-only
        /// pages an item targeting an index, then a suggestion to apply, then an index, then plain
        /// deselection. Open flyouts are closed first, which saves their edits before the new
        /// action runs. Exceptions are logged and swallowed.
        /// </summary>
        public void PrimaryClick(StatementPoint statementPoint)
        {
            try
            {
                TryCloseFlyouts();

                // A click on an existing tickmark keeps a Ctrl multi-selection and adds to it,
                // then opens the single or group flyout for the whole selection.
                if (IsReviewItemUnderCursor(statementPoint))
                {
                    TryRemoveSelection(statementPoint);
                    TrySelectFindings(statementPoint);
                    TryOpenFlyout(statementPoint);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
                    return;
                }

                // Read-only pages only open flyouts on items that target the clicked index;
                // suggestions are never applied here.
                if (IsReadOnly)
                {
                    if (IsIndexUnderCursor(statementPoint) && TryOpenFlyoutForTargetedIndex(statementPoint))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
                        return;
                    }

                    TryRemoveSelection(statementPoint);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action on readonly page.", null));
                    return;
                }

                // A plain click on a suggestion applies it at once, and the Ctrl selection is
                // always cleared afterwards.
                if (TryApplySuggestionUnderCursor(statementPoint))
                {
                    TryRemoveSelection(statementPoint, true);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
                    return;
                }

                if (IsIndexUnderCursor(statementPoint))
                {
                    // In the base class this is true only during ExecuteEditCalculation. The click
                    // then only redraws and is not logged.
                    if (TrySetIndexAsSelected(statementPoint))
                    {
                        PrimaryStatementViewerViewModel.Refresh();
                        return;
                    }

                    if (TryOpenFlyoutForTargetedIndex(statementPoint))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
                        return;
                    }

                    // No item targets the index, so the selection is dropped and a flyout opens on
                    // a new suggestion built from the index.
                    TryRemoveSelection(statementPoint, true);


                    OpenFlyoutForIndex(statementPoint);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
                    return;
                }

                TryRemoveSelection(statementPoint);
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $PrimaryClick", ex));
            }
        }

        /// <summary>
        /// Right-click precedence: an existing review item, then a suggestion (opened in a flyout,
        /// not applied), then an item targeting an index, then a comment flyout on the index, and
        /// last a blank flyout at the point. The read-only flag is not checked here.
        /// </summary>
        public void SecondaryClick(StatementPoint statementPoint)
        {
            try
            {
                TryCloseFlyouts();

                if (IsReviewItemUnderCursor(statementPoint))
                {
                    TryRemoveSelection(statementPoint);
                    TrySelectFindings(statementPoint);
                    TryOpenFlyout(statementPoint);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
                    return;
                }

                if (IsSuggestionUnderCursor(statementPoint, out var suggestion))
                {
                    OpenFlyout(suggestion, statementPoint);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $SecondaryClick action.", null));
                    return;
                }

                if (IsIndexUnderCursor(statementPoint))
                {
                    if (TryOpenFlyoutForTargetedIndex(statementPoint, true))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $PrimaryClick action.", null));
                        return;
                    }

                    // As long as the store finds the same index again, this opens a comment flyout
                    // and returns true. The blank flyout below is therefore reached only when no
                    // index is under the cursor.
                    if (TryOpenFlyoutToAddCommentOnIndex(statementPoint))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $SecondaryClick action.", null));
                        return;
                    }
                }

                // FlyoutContextItem is null here, so saving this flyout creates a standalone
                // comment if text was entered.
                OpenFlyout(statementPoint);
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $SecondaryClick action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $SecondaryClick", ex));
            }
        }

        /// <summary>
        /// Both flyouts close only when the window service reports a context flyout open. The group
        /// flyout is closed first.
        /// </summary>
        private void TryCloseFlyouts()
        {
            if (IsFlyoutOpen())
            {
                CloseGroupFlyout();
                CloseFlyout();
            }
        }

        private bool IsSuggestionUnderCursor(StatementPoint statementPoint, out ReviewItemSuggestion reviewItemSuggestion)
        {
            reviewItemSuggestion = statementPageService.GetSuggestion(statementPoint);
            return reviewItemSuggestion != null;
        }

        /// <summary>
        /// The base behaviour ignores the point and only checks the current event; subclasses can
        /// override it.
        /// </summary>
        protected virtual bool TrySetIndexAsSelected(StatementPoint statementPoint)
        {
            return currentEvent == EventType.ExecuteEditCalculation;
        }

        /// <summary>
        /// Looks for a review item whose target, not its tickmark, is under the point. Without Ctrl
        /// the flyout opens on that item. With Ctrl it opens for the whole selection, which becomes
        /// a group flyout when several items are selected on an editable page. Returns false only
        /// when no such item exists.
        /// </summary>
        protected virtual bool TryOpenFlyoutForTargetedIndex(StatementPoint statementPoint, bool isSecondaryClick = false)
        {
            var reviewItem = GetReviewItemForIndex(statementPoint);
            if (reviewItem == null)
                return false;

            TryRemoveSelection(statementPoint);
            TrySelectFindings(statementPoint);
            if (!CtrlIsPressed())
            {
                OpenFlyout(reviewItem, statementPoint);
            }
            else
            {
                TryOpenFlyout(statementPoint);
            }

            return true;
        }

        /// <summary>
        /// Holding Ctrl preserves a multi-selection; forceRemove clears it anyway.
        /// </summary>
        private void TryRemoveSelection(StatementPoint statementPoint, bool forceRemove = false)
        {
            if (!CtrlIsPressed() || forceRemove)
            {
                statementPageService.ClearCtrlSelectedItem(statementPoint.Page);
            }
        }

        private void TryOpenFlyout(StatementPoint statementPoint)
        {
            var selectedTickmarks = GetSelectedTickmarks(statementPoint);
            TryOpenFlyout(selectedTickmarks, statementPoint);
        }

        /// <summary>
        /// Chooses the flyout for a selection. With none selected it falls back to an index flyout,
        /// and several items on an editable page open the group flyout; otherwise the first item is
        /// used. If that item is on another page, the viewer scrolls there and the flyout is placed
        /// at the item's stored location instead of the click point.
        /// </summary>
        private void TryOpenFlyout(List<ReviewItem> selectedTickmarks, StatementPoint statementPoint)
        {
            if (selectedTickmarks.Count == 0)
            {
                OpenFlyoutForIndex(statementPoint);
                return;
            }

            if (selectedTickmarks.Count > 1 && !IsReadOnly)
            {
                OpenGroupFlyout();
            }
            else if (selectedTickmarks.First().PageNumber != primaryStatementViewerViewModel.CurrentPage)
            {
                ScrollToReviewItem(selectedTickmarks.First());
                OpenFlyoutNextToReviewItem(selectedTickmarks.First());
            }
            else
            {
                OpenFlyout(selectedTickmarks.First(), statementPoint);
            }
        }

        /// <summary>
        /// Works in two modes. On a click (selectionInProgress false) the store sets the selection
        /// from the item under the cursor, falling back to the item whose target is there. On a
        /// drag (true) flyouts are closed, the store's existing selection is read, and a flyout
        /// opens for it. The result is kept in SelectedReviewItems, and the return value tells
        /// whether anything is selected.
        /// </summary>
        public bool TrySelectFindings(StatementPoint statementPoint, bool selectionInProgress = false)
        {
            if (selectionInProgress)
            {
                TryCloseFlyouts();
            }

            IEnumerable<ReviewItem> selectedFindings = new List<ReviewItem>();
            var reviewItemUnderCursor = statementPageService.GetReviewItem(statementPoint);

            if (reviewItemUnderCursor == null)
                reviewItemUnderCursor = statementPageService.GetReviewItemFromTarget(statementPoint);

            if (selectionInProgress)
            {
                statementPageService.TryGetSelectedReviewItems(statementPoint.Page, out selectedFindings);
            }
            else
            {
                statementPageService.TrySetSelectedReviewItems(statementPoint.Page, reviewItemUnderCursor, out selectedFindings);
            }

            SelectedReviewItems = selectedFindings;
            bool selectedFindingsAreSelected = selectedFindings.Any();
            if (selectedFindingsAreSelected && selectionInProgress)
            {
                OnFindingsClickDragSelected(selectedFindings);
            }

            primaryStatementViewerViewModel.Refresh();
            return selectedFindingsAreSelected;
        }

        /// <summary>
        /// The flyout is anchored at the first selected item rather than at the mouse position.
        /// </summary>
        private void OnFindingsClickDragSelected(IEnumerable<ReviewItem> selectedFindings)
        {
            TryOpenFlyout(selectedFindings.ToList(), GetReviewItemLocation(selectedFindings.First()));
        }

        private bool IsReviewItemUnderCursor(StatementPoint statementPoint)
        {
            return statementPageService.GetReviewItem(statementPoint) != null;
        }

        /// <summary>
        /// Returns an empty list when the store reports no selection, which TryOpenFlyout treats as
        /// a click on an index.
        /// </summary>
        private List<ReviewItem> GetSelectedTickmarks(StatementPoint statementPoint)
        {
            if (statementPageService.TryGetSelectedReviewItems(statementPoint.Page, out var selectedFindings))
            {
                return selectedFindings.ToList();
            }

            return new List<ReviewItem>();
        }

        protected bool CtrlIsPressed()
        {
            return PrimaryStatementViewerViewModel.IsCtrlPressed();
        }

        private bool IsIndexUnderCursor(StatementPoint statementPoint)
        {
            return statementPageService.GetIndexedValue(statementPoint) != null;
        }

        /// <summary>
        /// The base lookup is by target location; subclasses can change which item an index maps
        /// to.
        /// </summary>
        protected virtual ReviewItem GetReviewItemForIndex(StatementPoint statementPoint)
        {
            return statementPageService.GetReviewItemFromTarget(statementPoint);
        }

        public void OpenFlyoutNextToReviewItem(ReviewItem reviewItem)
        {
            var statementPoint = GetReviewItemLocation(reviewItem);
            OpenFlyout(reviewItem, statementPoint);
        }

        /// <summary>
        /// Gives the rectangle used to place a flyout, tried in order: the tickmark rectangle when
        /// set, then the Target corners for a user-made comment without a target rectangle, else
        /// the target rectangle. An all-zero RectangleF counts as unset. Example: Target X1=10,
        /// X2=40, Y1=5, Y2=20 gives X=10, Y=5, Width=30, Height=15.
        /// </summary>
        public StatementPoint GetReviewItemLocation(ReviewItem reviewItem)
        {
            if (reviewItem.TickmarkLocation != default(RectangleF))
            {
                return new StatementPoint
                {
                    Page = reviewItem.PageNumber,
                    X = reviewItem.TickmarkLocation.X,
                    Y = reviewItem.TickmarkLocation.Y,
                    Width = reviewItem.TickmarkLocation.Width,
                    Height = reviewItem.TickmarkLocation.Height
                };
            }

            if (!reviewItem.OriginalSuggestion && reviewItem.OriginalStatus == ReviewStatus.Comment && reviewItem.TargetLocation == default(RectangleF))
            {
                return new StatementPoint
                {
                    Page = reviewItem.PageNumber,
                    X = reviewItem.Target.X1,
                    Y = reviewItem.Target.Y1,
                    Width = reviewItem.Target.X2 - reviewItem.Target.X1,
                    Height = reviewItem.Target.Y2 - reviewItem.Target.Y1
                };
            }

            return new StatementPoint
            {
                Page = reviewItem.PageNumber,
                X = reviewItem.TargetLocation.X,
                Y = reviewItem.TargetLocation.Y,
                Width = reviewItem.TargetLocation.Width,
                Height = reviewItem.TargetLocation.Height
            };
        }

        /// <summary>
        /// The store converts the suggestion under the point into a review item and returns both.
        /// The sidebar stays limited to Declined entries: a Declined suggestion leaves and a
        /// Declined new item enters. One creation is logged.
        /// </summary>
        protected virtual bool TryApplySuggestionUnderCursor(StatementPoint statementPoint)
        {
            if (statementPageService.TryApplySuggestion(statementPoint, out var oldSuggestion, out var newSuggestion))
            {
                pribevioMetricLogger.LogReviewItemCreated(1);
                if (oldSuggestion.Status == ReviewStatus.Declined) ReviewSidebarViewModel.RemoveSuggestion(oldSuggestion);

                if (newSuggestion.Status == ReviewStatus.Declined) ReviewSidebarViewModel.AddFinding(newSuggestion);
                PrimaryStatementViewerViewModel.UpdateSuggestionCount();
                PrimaryStatementViewerViewModel.Refresh();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Forcing Comment status makes OpenFlyout skip the custom stamp panel. Returns false when
        /// no index is under the point.
        /// </summary>
        protected bool TryOpenFlyoutToAddCommentOnIndex(StatementPoint statementPoint)
        {
            var indexValue = statementPageService.GetIndexedValue(statementPoint);
            if (indexValue != null)
            {
                var suggestion = statementPageService.CreateReviewItemSuggestionFromIndex(indexValue, ReviewType);
                suggestion.Status = ReviewStatus.Comment;
                OpenFlyout(suggestion, statementPoint);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the sidebar with a new one filled from the store with Declined suggestions and
        /// Declined review items only. Clicking a sidebar entry scrolls to it. OnReviewItemsChanged
        /// is copied at this moment. Exceptions are logged, which can leave the sidebar partly
        /// filled.
        /// </summary>
        public virtual void SetupReviewSidebarViewModelForVersion(bool isReadonly)
        {
            try
            {
                IsReadOnly = isReadonly;
                ReviewSidebarViewModel = new ReviewSidebarViewModel(ReviewSidebarTitle, ReviewType, tickmarkStampService, logger)
                {
                    OnNavigateToReviewItem = ScrollToReviewItem
                };

                ReviewSidebarViewModel.AddSuggestions(statementPageService.GetSuggestionsByStatus(ReviewStatus.Declined).ToList());
                ReviewSidebarViewModel.AddFindings(statementPageService.GetReviewItemsByStatus(ReviewStatus.Declined));
                ReviewSidebarViewModel.IsReadonly = isReadonly;
                ReviewSidebarViewModel.OnFindingsChanged = OnReviewItemsChanged;
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $SetupReviewSidebarViewModelForVersion", ex));
            }
        }

        /// <summary>
        /// The order is: set the item's page, clear any selection, then scroll to and select the
        /// item.
        /// </summary>
        public virtual void ScrollToReviewItem(ReviewItem item)
        {
            try
            {
                PrimaryStatementViewerViewModel.CurrentPage = item.PageNumber;
                PrimaryStatementViewerViewModel.RemoveSelection();
                PrimaryStatementViewerViewModel.ScrollAndSelect(item);
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ScrollToReviewItem action", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $ScrollToReviewItem", ex));
            }
        }

        /// <summary>
        /// Applies every pending suggestion after confirmation, Accepted ones first and then
        /// Declined. The guard exceptions are caught below, so with automation off or a read-only
        /// page only an error is logged. The metric uses the caller's count, not the number of
        /// items the store produced. Cancelling the dialog applies nothing.
        /// </summary>
        public void OnApplyAllTickmarks(int count)
        {
            try
            {
                if (!IsAutomationEnabled) throw new InvalidOperationException("Automation is disabled");

                if (IsReadOnly) throw new InvalidOperationException("Can't apply suggestions in readonly mode");

                if (ConfirmApplySuggestion(count, ReviewType))
                {
                    ApplySuggestionsByType(ReviewStatus.Accepted);
                    ApplySuggestionsByType(ReviewStatus.Declined);
                    pribevioMetricLogger.LogReviewItemCreated(count);
                    // An empty status word is formatted in because both kinds were applied.
                    var viewModel = new MessageBoxWindowViewModel(string.Format(Properties.Resources.ApplyTickmarkPopup_BulkApplySuggestionProcessedMessage, string.Empty, ReviewType.GetDescription()), true);
                    windowService.ShowDialogWindow<MessageBoxWindow>(viewModel);
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OnApplyAllTickmarks action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $OnApplyAllTickmarks", ex));
            }
        }

        /// <summary>
        /// Applies the current page's suggestions. When the store reports a failure, the jump-to
        /// popup offers the next page with suggestions, and the out values are still read
        /// afterwards. The sidebar loses the applied Declined suggestions and gains the new
        /// Declined items. The metric logs how many items were created.
        /// </summary>
        public virtual void ApplyToPage()
        {
            try
            {
                if (IsReadOnly) throw new InvalidOperationException("Can't apply suggestions in readonly mode");

                if (!statementPageService.TryApplySuggestionsToPage(PrimaryStatementViewerViewModel.CurrentPage, out var oldSuggestions, out var newReviewItems))
                {
                    JumpToPage.Execute(null);
                }

                if (newReviewItems.Any())
                {
                    ReviewSidebarViewModel.RemoveSuggestions(oldSuggestions.Where(s => s.Status == ReviewStatus.Declined).ToList());

                    ReviewSidebarViewModel.AddFindings(newReviewItems.Where(ri => ri.Status == ReviewStatus.Declined).ToList());
                    PrimaryStatementViewerViewModel.UpdateSuggestionCount();
                    PrimaryStatementViewerViewModel.Refresh();
                    pribevioMetricLogger.LogReviewItemCreated(newReviewItems.Count);
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ApplyToPage action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $ApplyToPage", ex));
            }
        }

        /// <summary>
        /// Same as OnApplyAllTickmarks, but only Accepted suggestions are applied and the message
        /// names the correct status.
        /// </summary>
        public void OnApplyCorrectSuggestions(int count)
        {
            try
            {
                if (!IsAutomationEnabled) throw new InvalidOperationException("Automation is disabled");

                if (IsReadOnly) throw new InvalidOperationException("Can't apply suggestions in readonly mode");

                if (ConfirmApplySuggestion(count, ReviewType))
                {
                    ApplySuggestionsByType(ReviewStatus.Accepted);
                    pribevioMetricLogger.LogReviewItemCreated(count);

                    var viewModel = new MessageBoxWindowViewModel(
                        string.Format(Properties.Resources.ApplyTickmarkPopup_BulkApplySuggestionProcessedMessage, Properties.Resources.ReviewStatus_Correct.ToLower(), ReviewType.GetDescription()), true);
                    windowService.ShowDialogWindow<MessageBoxWindow>(viewModel);
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OnApplyCorrectSuggestions action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $OnApplyCorrectSuggestions", ex));
            }
        }


        /// <summary>
        /// Only Declined suggestions are applied; the metric is logged before applying.
        /// </summary>
        public void OnApplyDeclinedSuggestions(int count)
        {
            try
            {
                if (!IsAutomationEnabled) throw new InvalidOperationException("Automation is disabled");

                if (IsReadOnly) throw new InvalidOperationException("Can't apply suggestions in readonly mode");

                if (ConfirmApplySuggestion(count, ReviewType))
                {
                    pribevioMetricLogger.LogReviewItemCreated(count);
                    ApplySuggestionsByType(ReviewStatus.Declined);
                    var viewModel = new MessageBoxWindowViewModel(
                        string.Format(Properties.Resources.ApplyTickmarkPopup_BulkApplySuggestionProcessedMessage, Properties.Resources.ReviewStatus_Incorrect.ToLower(), ReviewType.GetDescription()), true);
                    windowService.ShowDialogWindow<MessageBoxWindow>(viewModel);
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OnApplyDeclinedSuggestions action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $OnApplyDeclinedSuggestions", ex));
            }
        }

        /// <summary>
        /// Deletes whatever the open flyout is about and closes it. It closes through the window
        /// service and RemoveContextFlyoutViewModel rather than CloseFlyout, so SaveFlyoutContext
        /// does not run on the removed item.
        /// </summary>
        public virtual void RemoveFlyoutContextItem()
        {
            try
            {
                if (FlyoutContextItem == null)
                {
                    RemoveContextFlyoutViewModel();
                    windowService.CloseFlyout();
                    return;
                }

                GetContextFlyoutViewModel();

                // Every non-null FlyoutContextItem passes the ReviewItem test, so suggestions have
                // to be matched first to reach RemoveSuggestion.
                if (FlyoutContextItem is ReviewItemSuggestion suggestion)
                {
                    RemoveSuggestion(suggestion);
                }
                else if (FlyoutContextItem is ReviewItem reviewItem)
                {
                    RemoveReviewItem(reviewItem);
                }

                RemoveContextFlyoutViewModel();
                windowService.CloseFlyout();
                PrimaryStatementViewerViewModel.Refresh();
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $RemoveFlyoutContextItem action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $RemoveFlyoutContextItem", ex));
            }
        }

        #endregion

        #region Add remove review items

        /// <summary>
        /// Hands the document to the viewer and resets its view: bytes, drawable pages, read-only
        /// flag, title (with a read-only variant), page count, page 1, a new search service and an
        /// empty shape list. A missing document or cached stream throws NullReferenceException
        /// before the viewer is touched.
        /// </summary>
        protected virtual void SetPribevioDocument(IPribevioDocument pribevioDocument, Dictionary<int, IDrawablePage> drawablePages, bool isReadOnly)
        {
            if (pribevioDocument == null) throw new NullReferenceException(nameof(pribevioDocument));

            if (pribevioDocument.GetCachedStream() == null) throw new NullReferenceException("GetCachedStream can't be null");

            PrimaryStatementViewerViewModel.DocumentByteStream = pribevioDocument.GetCachedStream();
            PrimaryStatementViewerViewModel.DrawablePages = drawablePages;
            PrimaryStatementViewerViewModel.IsReadOnly = isReadOnly;

            PrimaryStatementViewerViewModel.StatusString = !isReadOnly ? pribevioDocument.DisplayName : string.Format(Properties.Resources.StatementViewer_DocumentName_Readonly, pribevioDocument.DisplayName);
            PrimaryStatementViewerViewModel.TotalPages = pribevioDocument.GetNumPages();
            PrimaryStatementViewerViewModel.CurrentPage = 1;
            PrimaryStatementViewerViewModel.SearchingService = new SearchingService(pribevioDocument, logger);

            PrimaryStatementViewerViewModel.DrawableShapes = new List<IDrawableShape>();
            SetupScrollbarHighlights();
        }

        /// <summary>
        /// Removes one item and keeps the sidebar in step. The applied suggestion is looked up
        /// while the item is still in the store, and it returns to the sidebar when either it or
        /// the item was Declined. Deleting an item that came from a suggestion logs an
        /// auto-tickmark deletion. The store then removes the item and the suggestion count is
        /// refreshed; the caller redraws.
        /// </summary>
        private void RemoveReviewItem(ReviewItem reviewItem)
        {
            var suggestion = statementPageService.GetAppliedSuggestion(reviewItem);
            if (suggestion != null)
            {
                if (suggestion.Status == ReviewStatus.Declined || reviewItem.Status == ReviewStatus.Declined)
                {
                    ReviewSidebarViewModel.AddSuggestion(suggestion);
                }
            }

            if (reviewItem.OriginalSuggestion)
            {
                pribevioMetricLogger.LogAutoTickmarkDeletedMetric(reviewItem);
            }

            if (reviewItem.Status == ReviewStatus.Declined)
            {
                ReviewSidebarViewModel.RemoveFinding(reviewItem);
            }

            statementPageService.RemoveReviewItem(reviewItem);
            PrimaryStatementViewerViewModel.UpdateSuggestionCount();
        }

        #endregion

        #region Custom tickmarks

        /// <summary>
        /// Builds the custom stamp panel for the item. Adding a stamp closes the context flyout
        /// through the window service, without saving, before the dialog opens. Deleting asks for
        /// confirmation, then falls back to the built-in stamp of the same status and closes the
        /// flyout with saving. Choosing a stamp selects it in both flyout models and records it as
        /// recently used. The list holds only stamps of this page's ReviewType.
        /// </summary>
        protected void CreateCustomTickmarksFlyoutViewModel(ReviewItem item)
        {
            customTickmarksFlyoutViewModel = new CustomTickmarksFlyoutViewModel
            {
                AddCustomTickmark = new RelayCommand(() =>
                {
                    windowService.CloseFlyout();
                    var viewModel = new NewCustomTickmarkDialogViewModel(tickmarkStampService, item);
                    windowService.ShowDialogWindow<NewCustomTickmarkDialog>(viewModel);
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed action to add custom tickmarks", null));
                }),
                DeleteCustomTickmark = new RelayCommand<TickmarkStampInfo>(stamp =>
                {
                    var viewModel = new MessageBoxWindowViewModel(string.Format(Properties.Resources.CustomTickmarks_DeleteTickmarks_Message, stamp.Name), false);
                    if (windowService.ShowDialogWindow<MessageBoxWindow>(viewModel))
                    {
                        tickmarkStampService.DeleteCustomStamp(stamp);
                        SetSelectedTickmarkToDefault(stamp);
                        CloseFlyout();
                    }

                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed action to delete custom tickmarks.", null));
                }),
                ChangeItemStatus = new RelayCommand<TickmarkStampInfo>(stamp =>
                {
                    customTickmarksFlyoutViewModel.SelectedTickmark = stamp;
                    tickmarkStampService.AddRecentlyUsedCustomTickmark(stamp);
                    GetContextFlyoutViewModel().SelectedTickmark = stamp;
                    GetContextFlyoutViewModel().RecentlyUsedCustomTickmarks = tickmarkStampService.GetRecentlyUsedCustomTickmarks();
                    logger?.Log(new LogEntry(LoggingEventType.Information, "Executed action to change custom tickmark status.", null));
                }),
                CustomTickmarks = tickmarkStampService.GetCustomStampsByType(ReviewType),
                SelectedTickmark = GetStampForTickmark(item),
            };
        }

        /// <summary>
        /// Only Accepted and Declined stamps have a built-in fallback; other statuses keep the
        /// current selection.
        /// </summary>
        private void SetSelectedTickmarkToDefault(TickmarkStampInfo stamp)
        {
            var flyoutViewModel = GetContextFlyoutViewModel();
            if (stamp.Status == ReviewStatus.Accepted)
                flyoutViewModel.SelectedTickmark = flyoutViewModel.AcceptedStamp;
            else if (stamp.Status == ReviewStatus.Declined) flyoutViewModel.SelectedTickmark = flyoutViewModel.DeclinedStamp;
        }

        /// <summary>
        /// SingleRule items store their stamp text with the index appended (see UpdateReviewItem),
        /// so the index is stripped to show the bare stamp. Example: Text A12 with Index 12 becomes
        /// A. Every occurrence of the index digits is removed.
        /// </summary>
        private TickmarkStampInfo GetStampForTickmark(ReviewItem item)
        {
            var stamp = tickmarkStampService.GetStampForTickmark(item);
            if (item.Type == ReviewType.SingleRule && !string.IsNullOrWhiteSpace(stamp.Text))
                stamp.Text = stamp.Text.Replace(item.Index.ToString(), string.Empty);
            return stamp;
        }

        #endregion

        #region Group flyout

        /// <summary>
        /// Bulk delete from the group flyout. The group window is closed through the window
        /// service, and SelectedReviewItems is then emptied, so no group update pass runs on the
        /// removed items. With Ctrl held, the Ctrl selection on the page at the viewer's centre is
        /// cleared too.
        /// </summary>
        protected virtual void RemoveSelectedReviewItems()
        {
            try
            {
                this.RemoveReviewItems(SelectedReviewItems.ToList());
                windowService.CloseGroupFlyout();
                SelectedReviewItems = new List<ReviewItem>();
                if (PrimaryStatementViewerViewModel.IsCtrlPressed())
                {
                    statementPageService.ClearCtrlSelectedItem(PrimaryStatementViewerViewModel.CenterStatementPoint.Page);
                }

                PrimaryStatementViewerViewModel.RemoveSelection();
                PrimaryStatementViewerViewModel.UpdateSuggestionCount();
                PrimaryStatementViewerViewModel.Refresh();
                logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $RemoveSelectedReviewItems action.", null));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $RemoveSelectedReviewItems", ex));
            }
        }
        /// <summary>
        /// Batch form of RemoveReviewItem, without the metrics. Declined findings leave the
        /// sidebar. Each item is paired with its applied suggestion, and those where either side
        /// was Declined go back to the sidebar. All of this happens before the store deletes the
        /// items.
        /// </summary>
        protected virtual void RemoveReviewItems(List<ReviewItem> reviewItems)
        {
            var incorrect = reviewItems.Where(ri => ri.Status == ReviewStatus.Declined).ToList();
            if (incorrect.Count > 0) ReviewSidebarViewModel.RemoveFindings(incorrect);

            var suggestions = reviewItems.Select(ri => (ri, s: statementPageService.GetAppliedSuggestion(ri)))
                .Where(p => p.s != null && (p.s.Status == ReviewStatus.Declined || p.ri.Status == ReviewStatus.Declined))
                .Select(p => p.s).ToList();

            if (suggestions.Count > 0) ReviewSidebarViewModel.AddSuggestions(suggestions);

            statementPageService.RemoveReviewItems(reviewItems);
        }

        /// <summary>
        /// The sidebar is touched only for Declined suggestions, since only those are listed.
        /// </summary>
        protected virtual void RemoveSuggestion(ReviewItemSuggestion suggestion)
        {
            statementPageService.RemoveSuggestion(suggestion);
            if (suggestion.Status == ReviewStatus.Declined) ReviewSidebarViewModel.RemoveSuggestion(suggestion);

            PrimaryStatementViewerViewModel.UpdateSuggestionCount();
        }

        #endregion

        #region Scrollbar

        /// <summary>
        /// A new list is assigned on each call, so the viewer receives a new collection rather than
        /// a changed one.
        /// </summary>
        protected virtual void SetupScrollbarHighlights()
        {
            if (statementPageService != null)
            {
                PrimaryStatementViewerViewModel.ScrollbarDrawableShapes = new List<ScrollbarHighlight>(statementPageService.GetScrollbarHighlights());
            }
        }

        /// <summary>
        /// The matching suggestions are copied into a list before applying, so the set is fixed
        /// before the store changes. The ApplyToPage command is told to re-check whether it can
        /// run.
        /// </summary>
        protected virtual void ApplySuggestionsByType(ReviewStatus status)
        {
            var oldSuggestions = statementPageService.GetSuggestionsByStatus(status).ToList();
            ApplySuggestions(oldSuggestions);
            PrimaryStatementViewerViewModel.UpdateSuggestionCount();
            PrimaryStatementViewerViewModel.ApplyToPageCommand.NotifyCanExecuteChanged();
            PrimaryStatementViewerViewModel.Refresh();
        }

        #endregion

        #region Context flyouts

        /// <summary>
        /// Applies group edits only when the group model reports IsUpdated, and only to the items
        /// in SelectedReviewItems at that moment. It then drops the model, closes the window and
        /// clears the selection.
        /// </summary>
        protected void CloseGroupFlyout()
        {
            if (contextGroupFlyoutViewModel == null) return;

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
        /// Saving must come first, because SaveFlyoutContext reads the flyout model that
        /// RemoveContextFlyoutViewModel discards.
        /// </summary>
        protected void CloseFlyout()
        {
            SaveFlyoutContext();
            RemoveContextFlyoutViewModel();
            windowService.CloseFlyout();
        }

        /// <summary>
        /// Runs only when a flyout model exists and the window service reports it open. The paths,
        /// in order: a suggestion context is applied; a comment whose text was cleared is deleted;
        /// any other non-suggestion item is updated; otherwise the text becomes a new comment. The
        /// second path uses the flyout's ReviewItem, not FlyoutContextItem.
        /// </summary>
        protected void SaveFlyoutContext()
        {
            var viewModel = GetContextFlyoutViewModel();
            if (viewModel != null && windowService.FlyoutIsOpen)
            {
                if (FlyoutContextItem is ReviewItemSuggestion reviewItemSuggestion)
                {
                    ApplySuggestionFromFlyout(reviewItemSuggestion, viewModel);
                }
                else if (viewModel.ReviewItem != null && viewModel.ReviewItem.Status == ReviewStatus.Comment && string.IsNullOrWhiteSpace(viewModel.Comment))
                {
                    RemoveComment(viewModel.ReviewItem);
                }
                else if (FlyoutContextItem != null && !FlyoutContextItem.IsSuggestion())
                {
                    UpdateReviewItemFromFlyout(FlyoutContextItem, viewModel);
                }
                else
                {
                    AddCommentReviewItemFromFlyout(viewModel);
                }
            }
        }


        /// <summary>
        /// Applies a suggestion from its flyout in one of two ways. With a stamp chosen,
        /// orientation, comment and custom text are copied onto the suggestion, it is applied with
        /// the stamp's status, and creation metrics are logged. With no stamp but an edited
        /// comment, it is applied as a comment. Otherwise nothing is saved and the suggestion
        /// stays. In both saving paths the sidebar swaps a Declined suggestion for a Declined item.
        /// </summary>
        protected virtual void ApplySuggestionFromFlyout(ReviewItemSuggestion reviewItemSuggestion, FlyoutViewModel flyoutViewModel)
        {
            ReviewItem reviewItem;
            if (flyoutViewModel.SelectedTickmark != null)
            {
                var status = flyoutViewModel.SelectedTickmark.Status;
                reviewItemSuggestion.Orientation = flyoutViewModel.Orientation;
                reviewItemSuggestion.Comment = flyoutViewModel.Comment;
                if (tickmarkStampService.IsCustomTickmark(flyoutViewModel.SelectedTickmark) && flyoutViewModel.SelectedTickmark != null)
                {
                    reviewItemSuggestion.CustomText = flyoutViewModel.SelectedTickmark.Text;
                    reviewItemSuggestion.Text = flyoutViewModel.SelectedTickmark.Text;
                }

                reviewItemSuggestion.TrySetOrientation(flyoutViewModel.Orientation);

                // The returned item then gets the trimmed comment and the stamp's status set
                // directly.
                reviewItem = statementPageService.ApplySuggestion(reviewItemSuggestion, status);
                reviewItem.Comment = flyoutViewModel.Comment.SafeTrim();
                reviewItem.Status = status;

                if (reviewItemSuggestion.Status == ReviewStatus.Declined) ReviewSidebarViewModel.RemoveSuggestion(reviewItemSuggestion);

                if (reviewItem.Status == ReviewStatus.Declined) ReviewSidebarViewModel.AddFinding(reviewItem);

                // Log metric! Only log when a valid tickmark is selected, not when a suggestion with comment is applied.
                pribevioMetricLogger?.LogReviewItemCreated(1);
                pribevioMetricLogger?.LogAutoTickmarkChangedMetric(reviewItem);
                // A new-tickmark metric is logged only for items that did not come from an
                // original suggestion.
                if (!reviewItem.OriginalSuggestion)
                    pribevioMetricLogger?.LogNewTickmarkMetric(reviewItem);
            }
            else if (ContextCommentUpdated(flyoutViewModel))
            {
                reviewItem = statementPageService.ApplySuggestion(reviewItemSuggestion, ReviewStatus.Comment, flyoutViewModel.Comment.SafeTrim());

                if (reviewItem == null)
                    return;

                if (reviewItemSuggestion.Status == ReviewStatus.Declined) ReviewSidebarViewModel.RemoveSuggestion(reviewItemSuggestion);

                if (reviewItem.Status == ReviewStatus.Declined) ReviewSidebarViewModel.AddFinding(reviewItem);

                if (reviewItem.Status == ReviewStatus.Comment)
                    pribevioMetricLogger?.LogCommentPlaced(reviewItem);
            }
            else
            {
                return;
            }

            PrimaryStatementViewerViewModel.Refresh();
            PrimaryStatementViewerViewModel.UpdateSuggestionCount();
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ApplySuggestionFromFlyout action", null));
        }

        /// <summary>
        /// When the flyout was prefilled with the context item's default comment, as
        /// SetCommentForContextFlyout does for Declined suggestions, an untouched flyout returns
        /// false and nothing is saved. Blank text also counts as unchanged.
        /// </summary>
        protected virtual bool ContextCommentUpdated(FlyoutViewModel flyoutViewModel)
        {
            return flyoutViewModel.Comment != this.FlyoutContextItem.GetDefaultComment(true) && !string.IsNullOrWhiteSpace(flyoutViewModel.Comment);
        }

        /// <summary>
        /// Blank text saves nothing. Without a flyout item, a standalone comment is placed at the
        /// flyout's page and position; with one, that item is applied as a suggestion with Comment
        /// status.
        /// </summary>
        private void AddCommentReviewItemFromFlyout(FlyoutViewModel flyoutViewModel)
        {
            if (string.IsNullOrWhiteSpace(flyoutViewModel.Comment)) return;

            ReviewItem reviewItem;
            if (flyoutViewModel.ReviewItem == null)
            {
                reviewItem = statementPageService.AddComment(flyoutViewModel.Comment.SafeTrim(), flyoutViewModel.FlyoutPosition.PageNumber, flyoutViewModel.FlyoutPosition.LocationOnViewer, ReviewType);
            }
            else
            {
                reviewItem = statementPageService.ApplySuggestion(flyoutViewModel.ReviewItem as ReviewItemSuggestion, ReviewStatus.Comment, flyoutViewModel.Comment.SafeTrim());
            }

            PrimaryStatementViewerViewModel.Refresh();
            pribevioMetricLogger?.LogCommentPlaced(reviewItem);
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $AddCommentReviewItemFromFlyout action", null));
        }

        /// <summary>
        /// Clearing the stamp on a tickmark turns it into a comment: a Declined finding leaves the
        /// sidebar and the comment becomes its text. The general update runs afterwards.
        /// </summary>
        private void UpdateReviewItemFromFlyout(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel)
        {
            if (reviewItem.Status != ReviewStatus.Comment && flyoutViewModel.SelectedTickmark == null)
            {
                if (reviewItem.Status == ReviewStatus.Declined) ReviewSidebarViewModel.RemoveFinding(reviewItem);
                reviewItem.Status = ReviewStatus.Comment;
                reviewItem.Text = flyoutViewModel.Comment.SafeTrim();
            }

            UpdateReviewItem(reviewItem, flyoutViewModel);
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $UpdateReviewItemFromFlyout action", null));
            pribevioMetricLogger.LogAutoTickmarkChangedMetric(reviewItem);
        }

        /// <summary>
        /// Computes four separate differences between the item and the flyout. The comment is
        /// written at once, and if nothing differs the method returns without persisting or
        /// redrawing. The status goes through UpdateFindingSidebar with the current status as the
        /// old one, which also sets it on a change. A Declined item's sidebar entry is refreshed
        /// after all changes.
        /// </summary>
        private void UpdateReviewItem(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel)
        {
            var newReviewStatusExists = this.TryGetNewReviewStatus(reviewItem, flyoutViewModel, out var newReviewStatus);
            var newOrientationExists = this.TryGetNewOrientation(reviewItem, flyoutViewModel, out var newOrientation);
            var newTickmarkTextExists = this.TryGetNewStampText(reviewItem, flyoutViewModel, out var stampText);
            var newCommentExists = this.TryGetNewComment(reviewItem, flyoutViewModel, newReviewStatus, out var newComment);
            if (newCommentExists) reviewItem.Comment = newComment;
            if (!newOrientationExists && !newReviewStatusExists && !newCommentExists && !newTickmarkTextExists) return;

            if (newTickmarkTextExists)
            {
                reviewItem.Text = stampText;
                //for act tickmarks the text change is done when the tickmark is added by appending the index
                //so if the tickmark is changed, the index has to be appended again
                if (reviewItem.Type == ReviewType.SingleRule && reviewItem.Status != ReviewStatus.Comment)
                    reviewItem.Text += reviewItem.Index;

                // Set custom text if custom tickmark is selected
                if (this.CustomTickmarkSelectedInFlyout(flyoutViewModel))
                {
                    reviewItem.CustomText = stampText;
                }
                else
                {
                    reviewItem.CustomText = null;
                }
            }

            // With the base TryGetNewReviewStatus, when no new status exists the value is either
            // the current status or NoAction on an item already made a comment, so this call then
            // changes nothing.
            UpdateFindingSidebar(reviewItem, newReviewStatus, reviewItem.Status);

            if (newReviewStatusExists)
                reviewItem.Status = newReviewStatus;

            if (newOrientationExists)
                reviewItem.Orientation = newOrientation;

            if (reviewItem.Status == ReviewStatus.Declined)
                ReviewSidebarViewModel.UpdateFinding(reviewItem);

            statementPageService.UpdateReviewItem(reviewItem);
            PrimaryStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// Moves an item into or out of the sidebar when its status crosses Declined. On leaving,
        /// the finding is removed before the status changes; on entering, the status is set before
        /// adding. An unchanged Declined status refreshes the entry only during
        /// ExecuteEditCalculation. Example: Accepted to Declined sets Declined, then adds.
        /// </summary>
        protected void UpdateFindingSidebar(ReviewItem reviewItem, ReviewStatus newReviewStatus, ReviewStatus oldReviewStatus)
        {
            var statusChanged = newReviewStatus != oldReviewStatus;

            // old was incorrect, new status is not incorrect
            if (statusChanged && oldReviewStatus == ReviewStatus.Declined && newReviewStatus != ReviewStatus.Declined)
            {
                ReviewSidebarViewModel.RemoveFinding(reviewItem);
                reviewItem.Status = newReviewStatus;
            }
            // old was not incorrect, new status is incorrect
            else if (statusChanged && oldReviewStatus != ReviewStatus.Declined && newReviewStatus == ReviewStatus.Declined)
            {
                reviewItem.Status = newReviewStatus;
                ReviewSidebarViewModel.AddFinding(reviewItem);
            }
            else if (!statusChanged && newReviewStatus == ReviewStatus.Declined && currentEvent == EventType.ExecuteEditCalculation)
            {
                this.ReviewSidebarViewModel.UpdateFinding(reviewItem);
            }
        }

        /// <summary>
        /// The suggestion counterpart. Leaving Declined or NoAction for another status removes the
        /// sidebar entry only when it was Declined, since the sidebar is filled with Declined
        /// suggestions, and then sets the status. Entering Declined from any other status sets it
        /// and adds the entry. An unchanged Declined status refreshes the entry.
        /// </summary>
        protected void UpdateSuggestionSidebar(ReviewItemSuggestion reviewItem, ReviewStatus newReviewStatus, ReviewStatus oldReviewStatus)
        {
            var statusChanged = newReviewStatus != oldReviewStatus;
            if (statusChanged && (oldReviewStatus == ReviewStatus.Declined || oldReviewStatus == ReviewStatus.NoAction) && newReviewStatus != ReviewStatus.Declined)
            {
                if (oldReviewStatus != ReviewStatus.NoAction)
                {
                    ReviewSidebarViewModel.RemoveSuggestion(reviewItem);
                }

                reviewItem.Status = newReviewStatus;
            }
            else if (statusChanged && (oldReviewStatus != ReviewStatus.Declined || oldReviewStatus == ReviewStatus.NoAction) && newReviewStatus == ReviewStatus.Declined)
            {
                reviewItem.Status = newReviewStatus;
                ReviewSidebarViewModel.AddSuggestion(reviewItem);
            }
            else if (!statusChanged && newReviewStatus == ReviewStatus.Declined)
            {
                ReviewSidebarViewModel.UpdateSuggestion(reviewItem);
            }
        }

        /// <summary>
        /// With a stamp selected, the out text is always that stamp's text. Switching between a
        /// custom stamp and a default-stamped item, or picking a non-custom stamp for an item
        /// without a default stamp, counts as a change; otherwise only differing text does.
        /// Example: a SingleRule item with Text A12 and selected stamp A differs, and
        /// UpdateReviewItem writes A and re-appends 12. With no stamp, the result is empty text and
        /// false.
        /// </summary>
        protected virtual bool TryGetNewStampText(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel, out string newStampText)
        {
            if (flyoutViewModel.SelectedTickmark != null)
            {
                newStampText = flyoutViewModel.SelectedTickmark.Text;
                if (CustomTickmarkSelectedInFlyout(flyoutViewModel) && tickmarkStampService.IsDefaultTickmark(reviewItem))
                {
                    return true;
                }

                if (!CustomTickmarkSelectedInFlyout(flyoutViewModel) && !tickmarkStampService.IsDefaultTickmark(reviewItem))
                {
                    return true;
                }

                if (CustomTickmarkSelectedInFlyout(flyoutViewModel) && tickmarkStampService.IsDefaultTickmark(reviewItem))
                {
                    return true;
                }

                if (reviewItem.Text == flyoutViewModel.SelectedTickmark.Text)
                {
                    return false;
                }

                if (reviewItem.Text != flyoutViewModel.SelectedTickmark.Text || reviewItem.CustomText != string.Empty)
                {
                    return true;
                }
            }

            newStampText = string.Empty;
            return false;
        }

        /// <summary>
        /// In the group version, only a text difference from the group flyout's StampText counts.
        /// </summary>
        protected virtual bool TryGetNewStampText(ReviewItem reviewItem, GroupFlyoutViewModel groupFlyoutViewModel, out string newStampText)
        {
            if (reviewItem.Text != groupFlyoutViewModel.StampText)
            {
                newStampText = groupFlyoutViewModel.StampText;
                return true;
            }

            newStampText = string.Empty;
            return false;
        }

        protected virtual bool CustomTickmarkSelectedInFlyout(FlyoutViewModel flyoutViewModel)
        {
            return tickmarkStampService.IsCustomTickmark(flyoutViewModel.SelectedTickmark);
        }

        /// <summary>
        /// No stamp selected yields NoAction and false. Otherwise the stamp's status becomes the
        /// new one whenever it differs from the item's; for example, a comment receiving an
        /// Accepted stamp becomes Accepted. An equal status returns the current one and false.
        /// </summary>
        protected virtual bool TryGetNewReviewStatus(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel, out ReviewStatus newReviewStatus)
        {
            if (flyoutViewModel.SelectedTickmark == null)
            {
                newReviewStatus = ReviewStatus.NoAction;
                return false;
            }

            if (flyoutViewModel.SelectedTickmark.Status == ReviewStatus.Declined && reviewItem.Status == ReviewStatus.Accepted)
            {
                newReviewStatus = ReviewStatus.Declined;
                return true;
            }

            if (flyoutViewModel.SelectedTickmark.Status == ReviewStatus.Accepted && reviewItem.Status == ReviewStatus.Declined)
            {
                newReviewStatus = ReviewStatus.Accepted;
                return true;
            }

            var status = flyoutViewModel.SelectedTickmark;
            if (status.Status == reviewItem.Status)
            {
                newReviewStatus = reviewItem.Status;
                return false;
            }

            newReviewStatus = status.Status;
            return true;
        }

        /// <summary>
        /// The base class never changes orientation from a flyout; subclasses that support
        /// orientation override this.
        /// </summary>
        protected virtual bool TryGetNewOrientation(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel, out ReviewOrientation newOrientation)
        {
            newOrientation = ReviewOrientation.None;
            return false;
        }

        /// <summary>
        /// Group edits only flip between Accepted and Declined. Example: with IncorrectSelected, an
        /// Accepted item becomes Declined, while an already Declined item reports no change.
        /// </summary>
        protected virtual bool TryGetNewReviewStatus(ReviewItem reviewItem, GroupFlyoutViewModel groupFlyoutViewModel, out ReviewStatus newReviewStatus)
        {
            if (groupFlyoutViewModel.IncorrectSelected && reviewItem.Status == ReviewStatus.Accepted)
            {
                newReviewStatus = ReviewStatus.Declined;
                return true;
            }

            if (groupFlyoutViewModel.CorrectSelected && reviewItem.Status == ReviewStatus.Declined)
            {
                newReviewStatus = ReviewStatus.Accepted;
                return true;
            }

            newReviewStatus = ReviewStatus.NoAction;
            return false;
        }

        protected virtual bool TryGetNewOrientation(ReviewItem reviewItem, GroupFlyoutViewModel groupFlyoutViewModel, out ReviewOrientation newOrientation)
        {
            newOrientation = ReviewOrientation.None;
            return false;
        }

        /// <summary>
        /// Declined suggestions start with their default comment, which ContextCommentUpdated later
        /// treats as unedited; other suggestions start empty.
        /// </summary>
        protected virtual void SetCommentForContextFlyout(FlyoutViewModel flyoutViewModel, ReviewItemSuggestion suggestion)
        {
            if (suggestion.Status == ReviewStatus.Declined)
            {
                flyoutViewModel.Comment = suggestion.GetDefaultComment(true);
                return;
            }

            flyoutViewModel.Comment = string.Empty;
        }

        /// <summary>
        /// The order is: context item, then the custom stamp panel (skipped for Comment), then the
        /// flyout model, then the window. Unlike the other overloads, no redraw follows.
        /// </summary>
        protected virtual void OpenFlyout(ReviewItemSuggestion suggestion, StatementPoint statementPoint)
        {
            FlyoutContextItem = suggestion;
            if (suggestion.Status != ReviewStatus.Comment)
            {
                CreateCustomTickmarksFlyoutViewModel(suggestion);
            }

            CreateContextFlyout(statementPoint, suggestion);
            windowService.OpenFlyout(GetContextFlyoutViewModel());
        }

        /// <summary>
        /// A blank flyout: with FlyoutContextItem null, saving it can only add a new comment.
        /// </summary>
        protected void OpenFlyout(StatementPoint statementPoint)
        {
            FlyoutContextItem = null;
            CreateContextFlyout(statementPoint, null);
            windowService.OpenFlyout(GetContextFlyoutViewModel());
            PrimaryStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// Unlike the suggestion overload, this builds the custom stamp panel even for comment
        /// items.
        /// </summary>
        protected virtual void OpenFlyout(ReviewItem reviewItem, StatementPoint statementPoint)
        {
            FlyoutContextItem = reviewItem;
            CreateCustomTickmarksFlyoutViewModel(reviewItem);
            CreateContextFlyout(statementPoint, reviewItem);
            windowService.OpenFlyout(GetContextFlyoutViewModel());
            this.PrimaryStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// Selections that contain a comment get no group flyout. The status and orientation passed
        /// in summarise the selection. The flyout's own close command only closes the window and
        /// leaves the model set, so the next CloseGroupFlyout still applies its edits.
        /// </summary>
        protected void OpenGroupFlyout()
        {
            var status = GetSelectedItemsStatus();
            var orientation = GetSelectedItemsOrientation();

            if (status == ReviewStatus.Comment) return;

            contextGroupFlyoutViewModel = new GroupFlyoutViewModel(tickmarkStampService, status, ReviewType, orientation, logger)
            {
                CloseWindow = new RelayCommand(() =>
                {
                    windowService.CloseGroupFlyout();
                }),
                RemoveAll = this.RemoveSelectedTickmarksCommand
            };
            windowService.OpenGroupFlyout(contextGroupFlyoutViewModel);
        }

        /// <summary>
        /// Summarises the selection for the group flyout. Any comment gives Comment, and both
        /// Accepted and Declined together give NoAction. Otherwise any Accepted gives Accepted, and
        /// everything else, including an empty selection, gives Declined. Example: two Accepted
        /// items give Accepted; two Declined items give Declined.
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
                    return ReviewStatus.NoAction;
                }
            }

            if (SelectedReviewItems.Any(finding => finding.Status == ReviewStatus.Accepted))
            {
                if (SelectedReviewItems.Any(finding => !(finding.Status == ReviewStatus.Declined)))
                {
                    return ReviewStatus.Accepted;
                }
            }

            return ReviewStatus.Declined;
        }

        /// <summary>
        /// A direction is returned only when every item shares it. Mixed orientations fall back to
        /// None.
        /// </summary>
        private ReviewOrientation GetSelectedItemsOrientation()
        {
            // With an empty selection both counts are zero, so Down is returned.
            if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.Down) == SelectedReviewItems.Count())
                return ReviewOrientation.Down;
            else if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.Left) == SelectedReviewItems.Count())
                return ReviewOrientation.Left;
            else if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.Right) == SelectedReviewItems.Count())
                return ReviewOrientation.Right;
            else if (SelectedReviewItems.Count(finding => finding.Orientation == ReviewOrientation.Up) == SelectedReviewItems.Count())
                return ReviewOrientation.Up;
            else
                return ReviewOrientation.None;
        }

        /// <summary>
        /// Applies a group flyout to each non-comment item. Changed items are collected and
        /// persisted in one store call, and sidebar additions and removals for status flips are
        /// batched after it. A new stamp text replaces Text and clears CustomText. Already Declined
        /// items whose text or orientation changed get their sidebar entry refreshed one by one.
        /// </summary>
        private void UpdateReviewItemList(List<ReviewItem> reviewItems, GroupFlyoutViewModel flyoutViewModel)
        {
            var incorrectFindingsToAdd = new List<ReviewItem>();
            var incorrectFindingsToRemove = new List<ReviewItem>();
            var allReviewItemsToUpdate = new List<ReviewItem>();

            foreach (var item in reviewItems)
            {
                if (item.Status != ReviewStatus.Comment)
                {
                    var newReviewStatusExists = this.TryGetNewReviewStatus(item, flyoutViewModel, out var newReviewStatus);
                    var newOrientationExists = this.TryGetNewOrientation(item, flyoutViewModel, out var newOrientation);
                    var newStampTextExists = this.TryGetNewStampText(item, flyoutViewModel, out var stampText);

                    if (newReviewStatusExists || newOrientationExists || newStampTextExists)
                    {
                        if (newStampTextExists)
                        {
                            item.Text = stampText;
                            item.CustomText = null;
                        }

                        // With the base group status check, a reported change is always a flip
                        // between Accepted and Declined, so exactly one of these two branches
                        // runs.
                        if (newReviewStatusExists && item.Status == ReviewStatus.Declined && newReviewStatus != ReviewStatus.Declined)
                        {
                            incorrectFindingsToRemove.Add(item);
                            item.Status = newReviewStatus;
                        }
                        else if (newReviewStatusExists && item.Status != ReviewStatus.Declined && newReviewStatus == ReviewStatus.Declined)
                        {
                            item.Status = newReviewStatus;
                            incorrectFindingsToAdd.Add(item);
                        }

                        if (newOrientationExists)
                            item.Orientation = newOrientation;

                        //the item is already in the List findingstoAdd and has been added before, changes would have been added to the item object
                        if ((newStampTextExists || newOrientationExists) && item.Status == ReviewStatus.Declined && !incorrectFindingsToAdd.Contains(item))
                            ReviewSidebarViewModel.UpdateFinding(item);

                        allReviewItemsToUpdate.Add(item);
                    }
                }
            }

            statementPageService.UpdateReviewItems(allReviewItemsToUpdate);
            if (incorrectFindingsToAdd.Count() != 0)
                ReviewSidebarViewModel.AddFindings(incorrectFindingsToAdd);

            if (incorrectFindingsToRemove.Count() != 0)
                ReviewSidebarViewModel.RemoveFindings(incorrectFindingsToRemove);

            PrimaryStatementViewerViewModel.Refresh();
        }

        #endregion

        #region Jump To

        /// <summary>
        /// Looks for the first suggestion after the current page. If there is one, the viewer shows
        /// a popup naming that page, with a command that moves there and refreshes the suggestion
        /// count. Without one, nothing is shown.
        /// </summary>
        private void NavigateToFirstSuggestion(RelayCommand command)
        {
            var suggestion = statementPageService.GetFirstSuggestionAfterPage(PrimaryStatementViewerViewModel.CurrentPage);
            if (suggestion != null)
            {
                PrimaryStatementViewerViewModel.JumpToPagePopupViewModel = new JumpToPagePopupViewModel(Properties.Resources.JumpToPage_PageNoSuggestion_Header,
                    string.Format(Properties.Resources.JumpToPage_PageNoSuggestion_Message, suggestion.PageNumber),
                    string.Format(Properties.Resources.JumpToPage_PageNoSuggestion_ButtonText, suggestion.PageNumber), suggestion.PageNumber)
                {
                    ScrollToPage = new RelayCommand<int>(page =>
                    {
                        PrimaryStatementViewerViewModel.CurrentPage = page;
                        PrimaryStatementViewerViewModel.UpdateSuggestionCount();
                    }),
                };
                PrimaryStatementViewerViewModel.ShowPribevioJumpToPage = true;
            }
        }

        #endregion

        #region General flyout actions

        /// <summary>
        /// Returns the dialog result; the bulk apply handlers proceed only on true.
        /// </summary>
        private bool ConfirmApplySuggestion(int count, ReviewType type)
        {
            var viewModel = CreateMessageBoxWindowViewModel(count, type);
            return windowService.ShowDialogWindow<MessageBoxWindow>(viewModel);
        }

        /// <summary>
        /// Builds the confirmation text from the count, the review type's description and a
        /// singular or plural word.
        /// </summary>
        public MessageBoxWindowViewModel CreateMessageBoxWindowViewModel(int count, ReviewType type)
        {
            var viewModel = new MessageBoxWindowViewModel(string.Format(Properties.Resources.ApplyTickmarkPopup_BulkApplySuggestionConfirmationMessage, count, type.GetDescription(), GetTickmarkWord(count)), false);
            return viewModel;
        }

        /// <summary>
        /// Only a count of exactly 1 uses the singular word; 0 and larger counts use the plural.
        /// </summary>
        private string GetTickmarkWord(int count)
        {
            if (count == 1)
                return Properties.Resources.Flyout_RemoveButton_Tickmark_Text.ToLower();
            else
                return Properties.Resources.Tickmarks_PluralText.ToLower();
        }

        /// <summary>
        /// The store turns the suggestions into review items; the sidebar then drops the Declined
        /// suggestions and lists the new Declined items. A null list throws NullReferenceException
        /// before the store is called.
        /// </summary>
        private void ApplySuggestions(List<ReviewItemSuggestion> suggestionsToApply)
        {
            if (suggestionsToApply == null) throw new NullReferenceException(nameof(suggestionsToApply));

            var newReviewItems = this.statementPageService.ApplySuggestions(suggestionsToApply);

            var removeFindings = suggestionsToApply.Where(s => s.Status == ReviewStatus.Declined).ToList();
            this.ReviewSidebarViewModel.RemoveSuggestions(removeFindings);

            var addFindings = newReviewItems.Where(s => s.Status == ReviewStatus.Declined).ToList();
            this.ReviewSidebarViewModel.AddFindings(addFindings);
        }

        #endregion

        #region Toggle through document pages

        /// <summary>
        /// Forwards viewer rotation requests; with no subscriber, nothing happens.
        /// </summary>
        private void HandleRotateDocumentPage(int pageNumber, int angle)
        {
            OnRotatePrimaryDocumentPage?.Invoke(pageNumber, angle);
        }

        #endregion

        /// <summary>
        /// Used when a comment's text was emptied in its flyout. Removal goes through
        /// RemoveReviewItem, so the sidebar and suggestion upkeep still apply.
        /// </summary>
        private void RemoveComment(ReviewItem reviewItem)
        {
            RemoveReviewItem(reviewItem);
            primaryStatementViewerViewModel.Refresh();
        }

        /// <summary>
        /// When a Declined item turns Accepted while the flyout still holds the item's default
        /// comment, the comment is cleared rather than kept. Otherwise the trimmed flyout text
        /// counts as new whenever it differs from the stored comment. Example: a finding with its
        /// default comment switched to an Accepted stamp ends with an empty comment.
        /// </summary>
        private bool TryGetNewComment(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel, ReviewStatus newReviewStatus, out string newComment)
        {
            if (reviewItem.Status == ReviewStatus.Declined && newReviewStatus == ReviewStatus.Accepted && reviewItem.StringIsDefaultComment(flyoutViewModel.Comment))
            {
                newComment = string.Empty;
                return true;
            }

            if (flyoutViewModel.Comment.SafeTrim() != reviewItem.Comment)
            {
               newComment = flyoutViewModel.Comment.SafeTrim();
                return true;
            }

            newComment = reviewItem.Comment;
            return false;
        }
    }
}
