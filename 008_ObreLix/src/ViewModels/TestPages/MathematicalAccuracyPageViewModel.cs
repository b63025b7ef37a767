/*
 * Runs the mathematical-accuracy review page. It opens a calculator filled from a review item's
 * amounts, gives context flyouts comments that take the deviation filter into account, applies
 * that filter to the page service and the active version, and drives an edit-calculation mode.
 * Edit mode is driven by events. The constructor subscribes to the observable event handler,
 * OnNext records the current event and runs its action, and OnCompleted later runs the save action
 * for that same recorded event, then resets it to None. FlyoutContextItem is shared state: the
 * edit, save and cancel steps read it, and ExitEditCalculationMode clears it.
 */
using IxdeLia.Index.Processor.Models;

using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;

using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages.MA;
using ObreLix.ViewModels.Controls;
using ObreLix.Services.Logging;
using ObreLix.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Microsoft.FeatureManagement;
using CommunityToolkit.Mvvm.Input;

using LogEntry = ObreLix.Services.Logging.LogEntry;
using ObreLix.Views.Controls;

namespace ObreLix.ViewModels.TestPages
{
    public class MathematicalAccuracyPageViewModel : BaseTestPageViewModel, IObserver<EventType>, IDisposable
    {
        private readonly IObservableEventHandler observableEventHandler;
        private readonly IVersionService versionService;
        /// <summary>
        /// Keyed by event type and sequence, so the same event can map to one action on OnNext and
        /// a different one on OnCompleted; a pair with no entry does nothing.
        /// </summary>
        private readonly Dictionary<(EventType, EventSequence), Action> eventTypeActions;
        /// <summary>
        /// Context items are grouped into columns by their right edge (X + Width), divided by this
        /// value, rounded and multiplied back, so edges that snap to the same multiple share a
        /// column.
        /// </summary>
        private const int CALCULATION_SELECTION_TOLERANCE = 10;

        private IMaStatementPageService maStatementPageService;
        /// <summary>
        /// Only ApplyFilter assigns this, and zero means no filter in the comment logic; setting up
        /// the sidebar from the stored version value does not change it.
        /// </summary>
        private long currentFilterValue;
        /// <summary>
        /// Holds the last comment chosen by SetCommentForContextFlyout.
        /// </summary>
        private string contextItemComment;
        private bool disposed;

        /// <summary>
        /// Assigned from outside and executed with no null check, so it must be set before
        /// ShowCalculator or edit mode runs; each call flips the calculator between open and
        /// closed.
        /// </summary>
        public ICommand ToggleCalculator;
        public FlyoutViewModel ContextFlyoutViewModel { get; set; }
        /// <summary>
        /// Set by SetCalculationMode and invoked by ShowCalculator with the values to load into the
        /// calculator.
        /// </summary>
        public Action<List<string>> OnCalculatorAutoSum;

        protected override ReviewType ReviewType { get => ReviewType.MathematicalAccuracy; }
        protected override string ReviewSidebarTitle { get => Properties.Resources.ReviewSidebar_Title_MA; }

        public MathematicalAccuracyPageViewModel(IWindowService _windowService, ITickmarkStampService _tickmarkStampService, bool _applyToDocumentAutomationEnabled, IMaStatementPageService _statementPageService, IDrawableItemsFactory _drawableItemsFactory, IFeatureManager _featureManager, IFSSMetricLogger _pribevioMetricLogger, ILogger _logger, IObservableEventHandler _observableEventHandler, IVersionService _versionService) : base(_windowService, _statementPageService, _tickmarkStampService, _drawableItemsFactory, _applyToDocumentAutomationEnabled, _featureManager, _pribevioMetricLogger, _logger)
        {
            maStatementPageService = _statementPageService;
            versionService = _versionService;
            observableEventHandler = _observableEventHandler;
            // Subscribing here lets OnNext and OnCompleted receive events; Dispose removes the
            // subscription.
            observableEventHandler.Subscribe(this);
            eventTypeActions = new Dictionary<(EventType, EventSequence), Action>()
            {
                { (EventType.ExecuteEditCalculation, EventSequence.OnNext), SetToEditCalculationMode },
                { (EventType.ExecuteEditCalculation, EventSequence.OnCompleted), SaveEditCalculation },
                { (EventType.CancelEditCalculation, EventSequence.OnNext), CancelEditCalculation }
            };
        }

        /// <summary>
        /// Hands the calculator's callbacks to the statement viewer so cell clicks feed operands
        /// and keys back. It clears any earlier selection first and marks the viewer's event as
        /// CalculatorSelection.
        /// </summary>
        public void SetCalculationMode(bool openCalculator, Action<List<string>> addOperands, Action onClearCalculator, Action<List<string>> autoSum, Action<Key, bool> updateKeys)
        {
            PrimaryStatementViewerViewModel.SetCalculationMode(openCalculator);
            PrimaryStatementViewerViewModel.ClearSelection();
            PrimaryStatementViewerViewModel.OnUpdateCalculator = addOperands;
            PrimaryStatementViewerViewModel.OnClearCalculator = onClearCalculator;
            PrimaryStatementViewerViewModel.OnUpdateCalculatorKeys = updateKeys;
            PrimaryStatementViewerViewModel.CurrentEvent = EventType.CalculatorSelection;
            OnCalculatorAutoSum = autoSum;
        }

        protected override void OpenFlyout(ReviewItemSuggestion suggestion, StatementPoint statementPoint)
        {
            base.OpenFlyout(suggestion, statementPoint);
            // The sidebar's filter text is parsed as a decimal so it can be compared with the
            // suggestion's deviation.
            var filterValue = decimal.Parse(ReviewSidebarViewModel.FilterValue);

            // Only open suggestions with at least two context items get a calculator. If a filter
            // is set and covers the deviation, nothing opens: with filter 5 and deviation -3, |−3|
            // = 3 ≤ 5, so the method returns early.
            if (suggestion.Status == ReviewStatus.Suggestion && suggestion.ContextItems.Count >= 2)
            {
                //Edge Case: The Suggestion is for filter
                if (filterValue != 0 && Math.Abs(suggestion.Deviation) <= filterValue) return;

                ShowCalculator(suggestion);
            }
        }

        protected override void OpenFlyout(ReviewItem reviewItem, StatementPoint statementPoint)
        {
            base.OpenFlyout(reviewItem, statementPoint);

            // Unlike the suggestion overload, no filter check is made here, but the item must
            // still be an original suggestion.
            if (reviewItem.OriginalSuggestion && (reviewItem.Status == ReviewStatus.Suggestion && reviewItem.ContextItems.Count >= 2))
            {
                ShowCalculator(reviewItem);
            }
        }

        /// <summary>
        /// Any open calculator is closed first, so the toggle below always opens it again. For an
        /// item of another review type the calculator is left closed.
        /// </summary>
        public void ShowCalculator(ReviewItem item)
        {
            if (windowService.CalculatorIsOpen)
            {
                ToggleCalculator.Execute(null);
            }

            if (item.Type == ReviewType.MathematicalAccuracy)
            {
                // The item's own amount goes first, followed by each context amount.
                var values = new List<string> { item.Amount.ToString() };
                // Columns are ordered left to right by their snapped right edge, and inside each
                // column amounts run top to bottom by Y. The list reads like the layout on the
                // page.
                var rectangleGroups = item.ContextItems
                    .GroupBy(rectangle => Math.Round((rectangle.TargetLocation.X + rectangle.TargetLocation.Width) / CALCULATION_SELECTION_TOLERANCE) * CALCULATION_SELECTION_TOLERANCE,
                        (key, rectangles) => new { Key = key, Rectangles = rectangles })
                    .OrderBy(group => group.Key)
                    .ToList();

                foreach (var rg in rectangleGroups)
                {
                    var innerRectangles = rg.Rectangles.OrderBy(rect => rect.TargetLocation.Y).ToArray();
                    foreach (var innerRect in innerRectangles)
                    {
                        values.Add(innerRect.Amount.ToString());
                    }
                }

                // The calculator is closed at this point, so executing the toggle opens it before
                // the values are passed in.
                ToggleCalculator.Execute(null);
                OnCalculatorAutoSum?.Invoke(values);
            }
        }

        protected override FlyoutViewModel GetContextFlyoutViewModel()
        {
            return ContextFlyoutViewModel;
        }

        protected override void RemoveContextFlyoutViewModel()
        {
            // Clears both the item and the flyout view model so no later step works on a closed
            // flyout.
            FlyoutContextItem = null;
            ContextFlyoutViewModel = null;
        }

        protected override void CreateContextFlyout(StatementPoint position, ReviewItem contextItem)
        {
            if (contextItem == null)
            {
                // With no item the flyout is anchored at the clicked point, and its read-only flag
                // comes from this page's IsReadOnly, while the other branches take it from the
                // sidebar.
                ContextFlyoutViewModel = new MaFlyoutViewModel(null, tickmarkStampService, new(position.Page, new((float)position.X, (float)position.Y)), logger, IsReadOnly, observableEventHandler);
            }
            else if (contextItem is ReviewItemSuggestion suggestion)
            {
                ContextFlyoutViewModel = new MaFlyoutViewModel(suggestion, tickmarkStampService, new(position.Page, new((float)position.X, (float)position.Y)), logger, ReviewSidebarViewModel.IsReadonly, observableEventHandler);
                // Only suggestions get a computed comment; findings keep the comment they already
                // have.
                SetCommentForContextFlyout(ContextFlyoutViewModel, suggestion);
            }
            else
            {
                ContextFlyoutViewModel = new MaFlyoutViewModel(contextItem, tickmarkStampService, new(position.Page, new((float)position.X, (float)position.Y)), logger, ReviewSidebarViewModel.IsReadonly, observableEventHandler);
            }

            // The commands are wired after every branch, so each new flyout gets remove,
            // close-on-key and custom-tickmark handling.
            ContextFlyoutViewModel.Remove = new RelayCommand(RemoveFlyoutContextItem);
            ContextFlyoutViewModel.KeyDownCommentHandler = new RelayCommand(CloseFlyout);
            ContextFlyoutViewModel.OpenCustomTickmarks = new RelayCommand(() =>
            {
                // The custom tickmark flyout starts with the tickmark that is selected in the
                // current context flyout.
                customTickmarksFlyoutViewModel.SelectedTickmark = GetContextFlyoutViewModel().SelectedTickmark;
                windowService.OpenCustomTickmarkFlyout(customTickmarksFlyoutViewModel);
                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $OpenCustomTickmarks action."));
            });
        }

        public override void SetupReviewSidebarViewModelForVersion(bool isReadonly)
        {
            base.SetupReviewSidebarViewModelForVersion(isReadonly);
            // The sidebar's numeric deviation and its text field both start from the filter value
            // stored on the active version, and OnApplyFilter routes later changes back to
            // ApplyFilter.
            ReviewSidebarViewModel.CurrentDeviation = versionService.GetActiveVersion().MAFilterValue;
            ReviewSidebarViewModel.FilterValue = versionService.GetActiveVersion().MAFilterValue.ToString();
            ReviewSidebarViewModel.OnApplyFilter = ApplyFilter;
            ReviewSidebarViewModel.Suggestions.Refresh();
        }

        protected override void SetCommentForContextFlyout(FlyoutViewModel flyoutViewModel, ReviewItemSuggestion suggestion)
        {
            bool hasFilterComment = false;
            // The filter message wins only for an original suggestion whose deviation is nonzero
            // and within the filter. With filter 10 and deviation 4 the message is used; with
            // deviation 0 the status default is used instead.
            if (suggestion.OriginalSuggestion && currentFilterValue != 0 && Math.Abs(suggestion.Deviation) != 0 && Math.Abs(suggestion.Deviation) <= currentFilterValue)
            {
                contextItemComment = string.Format(Properties.Resources.Message_FilterData, currentFilterValue);
                hasFilterComment = true;
            }
            else if (suggestion.Status == ReviewStatus.Suggestion)
            {
                contextItemComment = suggestion.GetDefaultComment(true);
            }
            else
            {
                contextItemComment = string.Empty;
            }
            flyoutViewModel.Comment = contextItemComment;
            // This only ever turns automated text on; a flyout that already showed it keeps
            // showing it.
            flyoutViewModel.ShowAutomatedText = (hasFilterComment || flyoutViewModel.ShowAutomatedText);
        }

        public void ApplyFilter(long filterValue)
        {
            try
            {
                // The page service filters first, then the value is stored on the active version,
                // then the viewer redraws. If a later step throws, the error is logged and
                // currentFilterValue has already changed.
                currentFilterValue = filterValue;
                maStatementPageService.ApplyFilter(filterValue);
                versionService.GetActiveVersion().MAFilterValue = filterValue;
                PrimaryStatementViewerViewModel.Refresh();
            }
            catch (Exception exception)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $ApplyFilter", exception));
            }
        }

        protected override bool TryGetNewOrientation(ReviewItem reviewItem, GroupFlyoutViewModel groupFlyoutViewModel, out ReviewOrientation newOrientation)
        {
            // A group without a shared direction (None) never counts as a change. An orientation equal to the
            // item's current one is not a change either.
            if (groupFlyoutViewModel.Orientation == ReviewOrientation.None)
            {
                newOrientation = ReviewOrientation.None;
                return false;
            }
            else if (groupFlyoutViewModel.Orientation != reviewItem.Orientation)
            {
                newOrientation = groupFlyoutViewModel.Orientation;
                return true;
            }
            else
            {
                newOrientation = ReviewOrientation.None;
                return false;
            }
        }

        protected override bool TryGetNewOrientation(ReviewItem reviewItem, FlyoutViewModel flyoutViewModel, out ReviewOrientation newOrientation)
        {
            // Unlike the group overload, None here counts as a new orientation whenever it
            // differs from the item's.
            if (flyoutViewModel.Orientation != reviewItem.Orientation)
            {
                newOrientation = flyoutViewModel.Orientation;
                return true;
            }
            else
            {
                newOrientation = ReviewOrientation.None;
                return false;
            }
        }

        protected override bool ContextCommentUpdated(FlyoutViewModel flyoutViewModel)
        {
            // A comment equal to the filter message for the current filter is not counted as an
            // edit, so the automated text is not saved as a user comment.
            return base.ContextCommentUpdated(flyoutViewModel) && flyoutViewModel.Comment != string.Format(Properties.Resources.Message_FilterData, currentFilterValue);
        }

        private void SetToEditCalculationMode()
        {
            // Nothing happens without a flyout item except the log line. Otherwise the flyout is
            // saved and closed and the calculator is shut before the item's calculation cells are
            // highlighted for editing.
            try
            {
                if (FlyoutContextItem is not null)
                {
                    SaveFlyoutContext();
                    windowService.CloseFlyout();
                    if (windowService.CalculatorIsOpen)
                    {
                        ToggleCalculator.Execute(null);
                    }

                    // OnNext stores the event before running this action, so the viewer receives
                    // ExecuteEditCalculation here.
                    PrimaryStatementViewerViewModel.CurrentEvent = currentEvent;
                    PrimaryStatementViewerViewModel.CalculationMode = true;
                    maStatementPageService.AddToCalculationHighlight(FlyoutContextItem, true);
                    PrimaryStatementViewerViewModel.Refresh();
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $SetToEditCalculationMode command."));
            }
            catch (Exception exception)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, $"AddToCalculationHighlight -> FlyoutContextItem has no corresponding statement page.", exception));
            }
        }

        private void UpdateReviewSidebar(ReviewStatus oldStatus, ReviewStatus newStatus)
        {
            // The callees take the new status before the old one, the reverse of this method's
            // parameters.
            if (FlyoutContextItem is ReviewItemSuggestion suggestion)
            {
                UpdateSuggestionSidebar(suggestion, newStatus, oldStatus);
            }
            else
            {
                UpdateFindingSidebar(FlyoutContextItem, newStatus, oldStatus);
            }
        }

        private void SaveEditCalculation()
        {
            try
            {
                if (FlyoutContextItem is null) return;

                // This is checked before UpdateReviewItem can change the status. A comment of ""
                // with a null default counts as the default, so it will be replaced.
                bool hasDefaultComment = FlyoutContextItem.Comment == (FlyoutContextItem.GetDefaultComment(false) ?? string.Empty);
                var oldStatus = FlyoutContextItem.Status;
                // The page service recomputes the item from the edited calculation and returns its
                // status afterwards.
                var newStatus = maStatementPageService.UpdateReviewItem(FlyoutContextItem, oldStatus);

                FlyoutContextItem.Comment = GetUpdatedCommentAfterEditCalculation(FlyoutContextItem, newStatus, hasDefaultComment);
                UpdateReviewSidebar(oldStatus, newStatus);
                // The sidebar update and the update callback run before ExitEditCalculationMode,
                // because that call sets FlyoutContextItem to null.
                maStatementPageService.OnReviewItemUpdated?.Invoke(FlyoutContextItem);

                ExitEditCalculationMode();

                // The suggestion count is refreshed only when the item was Open before the edit.
                if (oldStatus == ReviewStatus.Open)
                {
                    PrimaryStatementViewerViewModel.UpdateSuggestionCount();
                }

                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $SaveEditCalculation command."));
            }
            catch (NullReferenceException exception)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, $"UpdateReviewItem -> FlyoutContextItem is null.", exception));
            }
            catch (ArgumentException exception)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, $"UpdateReviewItem -> FlyoutContextItem has no corresponding statement page.", exception));
            }
            catch (InvalidOperationException exception)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, $"UpdateReviewItem -> One of FlyoutContextItem was not found.", exception));
            }
            catch (Exception exception)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, $"UpdateReviewItem -> Unexpected error occurred during execution of SaveEditCalculation", exception));
            }
        }

        private string GetUpdatedCommentAfterEditCalculation(ReviewItem reviewItem, ReviewStatus newStatus, bool hasDefaultComment)
        {
            // A comment the user changed is kept as is; only a default comment is swapped for the
            // new status's default.
            if (!hasDefaultComment)
            {
                return reviewItem.Comment;
            }

            return reviewItem.GetCommentForStatus(newStatus);
        }

        private void CancelEditCalculation()
        {
            try
            {
                if (FlyoutContextItem is null) return;

                // Highlights added for editing are cleared before leaving the mode; only
                // ArgumentException is caught here.
                maStatementPageService.ClearHighlightedIndexesForCalculation(FlyoutContextItem);
                ExitEditCalculationMode();
                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $CancelEditCalculation command."));
            }
            catch (ArgumentException exception)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, $"ClearHighlightedIndexesForCalculation -> FlyoutContextItem has no corresponding statement page.", exception));
            }
        }

        private void ExitEditCalculationMode()
        {
            // Resets the viewer to normal selection, drops the flyout item and sends None to the
            // event handler so subscribers leave edit mode.
            PrimaryStatementViewerViewModel.CurrentEvent = EventType.None;
            PrimaryStatementViewerViewModel.CalculationMode = false;
            PrimaryStatementViewerViewModel.ClearSelection();
            PrimaryStatementViewerViewModel.Refresh();
            FlyoutContextItem = null;
            observableEventHandler.Notify(EventSequence.OnNext, EventType.None);
        }

        public void OnNext(EventType value)
        {
            // Every event is recorded, even one with no action, so OnCompleted and
            // TrySetIndexAsSelected can see which event is active.
            currentEvent = value;
            if (eventTypeActions.TryGetValue((value, EventSequence.OnNext), out var action))
            {
                action?.Invoke();
            }
        }

        public void OnError(Exception error)
        {
            logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $OnError of $MathematicalAccuracyPageViewModel", error));
        }

        public void OnCompleted()
        {
            // The save action comes from the last event received by OnNext, and the event is reset
            // to None afterwards, so a second completion runs nothing.
            if (eventTypeActions.TryGetValue((currentEvent, EventSequence.OnCompleted), out var action))
            {
                action?.Invoke();
            }

            currentEvent = EventType.None;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override bool TrySetIndexAsSelected(StatementPoint statementPoint)
        {
            // Outside edit mode the click is not handled here. In edit mode a click without Ctrl
            // returns true and changes nothing, while Ctrl-click adds that cell to the calculation
            // and adds its page to the computation.
            if (currentEvent != EventType.ExecuteEditCalculation)
            {
                return false;
            }
            else if (currentEvent == EventType.ExecuteEditCalculation && !CtrlIsPressed())
            {
                return true;
            }

            var indexedValue = maStatementPageService.GetIndexedValue(statementPoint);
            PrimaryStatementViewerViewModel.AddPageForComputation(statementPoint.Page);
            return maStatementPageService.TrySetAsHighlighted(indexedValue, true);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls unsubscribe only once.
            if (!disposed)
            {
                if (disposing)
                {
                    observableEventHandler.Unsubscribe(this);
                }
                disposed = true;
            }
        }
    }
}
