/*
 * View model for the primary statement viewer. It adds to the reference viewer a rubber-band
 * selection, dragging of selected tickmarks, calculator selections and commands that apply
 * suggested tickmarks. A left press followed by enough mouse movement turns on selectionInProgress
 * in RequiresRepaint. BeforePaint then builds a selection box from the press point to the cursor,
 * and RenderInteractivePage either hands that box to the page's SelectItems or drags the selected
 * items, clamped to the page bounds. On release, HandleLeftButtonRelease commits the drag or the
 * selection and feeds the calculator callbacks, recording touched pages in PagesWithComputation so
 * ClearSelection can reset them. The three tickmark automation commands exist only when the
 * constructor flag is set, and their CanExecute is re-evaluated on page change and on Refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.Enum;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.ViewModels;
using ObreLix.ViewModels.Controls.DocumentViewer;
using ObreLix.Views.Controls;
using Microsoft.FeatureManagement;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using QualeZo.Models;

namespace ObreLix.ViewModels.Controls.DocumentViewer
{
    public class PrimaryStatementViewerViewModel : ReferenceStatementViewerViewModel
    {
        /// <summary>
        /// Overrides the base hover cursor so this viewer shows a hand.
        /// </summary>
        public override System.Windows.Forms.Cursor HoveredCursor => System.Windows.Forms.Cursors.Hand;

        /// <summary>
        /// Set by RequiresRepaint once the left button is held and the mouse has moved far enough.
        /// Cleared on left button release. GetStatementSelectionBox returns null unless it is set,
        /// and RenderInteractivePage suppresses hover while it is set.
        /// </summary>
        private bool   selectionInProgress;
        /// <summary>
        /// Page on which the selection box last selected items in RenderInteractivePage. On
        /// release, that page's selection is added to the running computation.
        /// </summary>
        private int    calculationSelectionPage;
        /// <summary>
        /// Fixed by the constructor. When false, the three tickmark commands are never created, so
        /// every call on them is guarded by this flag.
        /// </summary>
        private bool   automationEnabled;
        public Action  OnApplyToPage;
        /// <summary>
        /// The apply callbacks receive the summed suggestion count over every page, filtered by
        /// review status for the correct and declined variants.
        /// </summary>
        public Action<int> OnApplyAllTickmarks;
        public Action<int> OnApplyDeclinedSuggestions;
        public Action<int> OnApplyCorrectSuggestions;
        public Action<List<string>> OnUpdateCalculator;
        /// <summary>
        /// Receives a key and whether Shift is held; a Key.None, false call resets the calculator's
        /// key state.
        /// </summary>
        public Action<Key, bool> OnUpdateCalculatorKeys;

        public Action OnClearCalculator;
        public Action<StatementPoint> OnInteractiveItemHovered;
        public Action OnInteractiveItemUnhovered;

        protected Dictionary<int, IDrawablePage> drawablePages;

        private ICommand applySuggestionCommand;
        private JumpToPagePopupViewModel jumpToPagePopupViewModel;
        private bool showPribevioJumpToPage;
        private RelayCommand applyToPageCommand;
        private string suggestionCount;
        private RelayCommand applyTickmarksCommand;
        private RelayCommand applySuggestedCorrectTickmarksCommand;
        private RelayCommand applySuggestedIncorrectTickmarksCommand;
        private Dictionary<string, RelayCommand> applyTickmarkPopupCommands;

        /// <summary>
        /// Typed page map; the base class works on the BaseDrawablePages view of the same pages.
        /// </summary>
        public Dictionary<int, IDrawablePage> DrawablePages
        {
            get => drawablePages;
            set
            {
                // Assigning the same dictionary instance is a no-op, so the projected base map is
                // not rebuilt.
                if (value == drawablePages)
                    return;

                // Each page is cast to IBaseDrawablePage into a new dictionary with the same keys,
                // so both views hold the same page objects.
                BaseDrawablePages = value.ToDictionary(pdp => pdp.Key, pdp => (IBaseDrawablePage)pdp.Value);
                drawablePages = value;
            }
        }

        /// <summary>
        /// Pages whose running computation has been touched. A release appends without checking for
        /// duplicates, while AddPageForComputation checks first. ClearSelection walks this list but
        /// does not empty it.
        /// </summary>
        private List<int> PagesWithComputation = new();
        private IDrawableItemsFactory drawableItemsFactory;
        private StatementSelectionBox statementSelectionBox;
        /// <summary>
        /// Working copy of the base's last committed drag point, advanced only by the offset
        /// actually applied in a frame.
        /// </summary>
        private StatementPoint committedDragPoint;

        public ICommand ApplySuggestionCommand
        {
            get => applySuggestionCommand;
            set => SetProperty(ref applySuggestionCommand, value);
        }

        public JumpToPagePopupViewModel JumpToPagePopupViewModel
        {
            get => jumpToPagePopupViewModel;
            set => SetProperty(ref jumpToPagePopupViewModel, value);
        }

        public bool ShowPribevioJumpToPage
        {
            get => showPribevioJumpToPage;
            set => SetProperty(ref showPribevioJumpToPage, value);
        }

        public RelayCommand ApplyToPageCommand
        {
            // Created lazily on first read. CanExecute asks whether any page in the document has
            // suggestions, not just the current page.
            get => applyToPageCommand ?? (applyToPageCommand = new RelayCommand(ApplyToPage, DocumentHasSuggestions));
            set => SetProperty(ref applyToPageCommand, value);
        }

        public string SuggestionCount
        {
            get => suggestionCount;
            set => SetProperty(ref suggestionCount, value);
        }

        public RelayCommand ApplyTickmarksCommand
        {
            get => applyTickmarksCommand;
            // Besides storing the command, it registers it in the popup map under its localized
            // label the first time. A later assignment updates the property but leaves the
            // existing map entry pointing at the earlier command.
            set
            {
                SetProperty(ref applyTickmarksCommand, value);
                if (ApplyTickmarkPopupCommands != null && !ApplyTickmarkPopupCommands.ContainsKey(Properties.Resources.ApplyTickmarks_AllTickmarks))
                {
                    ApplyTickmarkPopupCommands.Add(Properties.Resources.ApplyTickmarks_AllTickmarks, value);
                }
            }
        }

        public RelayCommand ApplySuggestedCorrectTickmarksCommand
        {
            get => applySuggestedCorrectTickmarksCommand;
            set
            {
                SetProperty(ref applySuggestedCorrectTickmarksCommand, value);
                if (ApplyTickmarkPopupCommands != null && !ApplyTickmarkPopupCommands.ContainsKey(Properties.Resources.ApplyTickmarks_AllCorrectTickmarks))
                {
                    ApplyTickmarkPopupCommands.Add(Properties.Resources.ApplyTickmarks_AllCorrectTickmarks, value);
                }
            }
        }

        public RelayCommand ApplySuggestedIncorrectTickmarksCommand
        {
            get => applySuggestedIncorrectTickmarksCommand;
            set
            {
                SetProperty(ref applySuggestedIncorrectTickmarksCommand, value);
                if (ApplyTickmarkPopupCommands != null && !ApplyTickmarkPopupCommands.ContainsKey(Properties.Resources.ApplyTickmarks_AllIncorrectTickmarks))
                {
                    ApplyTickmarkPopupCommands.Add(Properties.Resources.ApplyTickmarks_AllIncorrectTickmarks, value);
                }
            }
        }

        /// <summary>
        /// Maps localized popup labels to tickmark commands; filled by the three command setters
        /// and only created when automation is enabled.
        /// </summary>
        public Dictionary<string, RelayCommand> ApplyTickmarkPopupCommands
        {
            get => applyTickmarkPopupCommands;
            set => SetProperty(ref applyTickmarkPopupCommands, value);
        }

        public PrimaryStatementViewerViewModel(
            bool applyToDocumentAutomationEnabled,
            IDrawableItemsFactory _drawableItemsFactory,
            IFeatureManager _featureManager,
            ILogger _logger
            ) : base(_featureManager, _logger)
        {
            automationEnabled = applyToDocumentAutomationEnabled;
            if (automationEnabled)
            {
                // The map must exist before SetupAutomationCommands runs, because the command
                // setters add their entries to it and skip the add when it is null.
                ApplyTickmarkPopupCommands = new Dictionary<string, RelayCommand>();
                SetupAutomationCommands();
            }
            AutomationButtonEnabled = automationEnabled;
            drawableItemsFactory = _drawableItemsFactory;
        }

        public void RemoveSelection()
        {
            // Page 0 or below is treated as no center point, so nothing is cleared.
            if (CenterStatementPoint.Page > 0 && DrawablePages != null && DrawablePages.TryGetValue(CenterStatementPoint.Page, out IDrawablePage page))
            {
                page.ClearSelectedItem();
                Refresh();
            }
        }

        protected override List<IDrawableShape> BeforePaint()
        {
            // A read-only viewer never draws a selection box.
            if (IsReadOnly)
                return new List<IDrawableShape>();

            var shapesToHighlight = new List<IDrawableShape>();
            // Rebuilt on every paint and kept in a field so RenderInteractivePage, which runs
            // during the same paint, can select items inside it.
            statementSelectionBox = GetStatementSelectionBox();
            if (statementSelectionBox != null && selectionInProgress && DrawablePages != null)
            {
                if (DrawablePages.TryGetValue(CurrentPage, out IDrawablePage page))
                {
                    // If the cursor has left the pressed page, the box is not drawn. The field
                    // still holds it, so items on the pressed page can still be selected.
                    if (LeftButtonPressedPoint.Page != CursorStatementPoint.Page)
                        return shapesToHighlight;

                    shapesToHighlight.Add(statementSelectionBox);
                }
            }

            return shapesToHighlight;
        }

        public override void OnPageChanged()
        {
            UpdateSuggestionCount();
        }

        public virtual void UpdateSuggestionCount()
        {
            // Reset first so a page with zero suggestions shows an empty string rather than "0".
            SuggestionCount = string.Empty;
            if (DrawablePages != null && DrawablePages.TryGetValue(CurrentPage, out var drawablePage) && drawablePage.GetSuggestionCount() != 0)
            {
                SuggestionCount = $"{drawablePage.GetSuggestionCount()}";
            }

            if (automationEnabled)
            {
                ApplyTickmarksCommand.NotifyCanExecuteChanged();
                ApplySuggestedCorrectTickmarksCommand.NotifyCanExecuteChanged();
                ApplySuggestedIncorrectTickmarksCommand.NotifyCanExecuteChanged();
            }

            ApplyToPageCommand.NotifyCanExecuteChanged();
        }

        public override void Refresh()
        {
            base.Refresh();
            if (automationEnabled)
            {
                ApplyTickmarksCommand.NotifyCanExecuteChanged();
                ApplySuggestedCorrectTickmarksCommand.NotifyCanExecuteChanged();
                ApplySuggestedIncorrectTickmarksCommand.NotifyCanExecuteChanged();
            }

            ApplyToPageCommand.NotifyCanExecuteChanged();
        }

        public virtual bool IsCtrlPressed()
        {
            // Either Ctrl key counts.
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        protected override void HandleKeyButtonPressCommand(KeyEvents key)
        {
            // Only records the key; HandleLeftButtonRelease reads it to decide between replacing
            // and extending a selection.
            this.keyButtonPress = key;
        }

        protected override void HandleLeftButtonRelease()
        {
            try
            {
                // Except while editing a calculation, every release clears the center point.
                if (CurrentEvent != EventType.ExecuteEditCalculation) ClearCenterStatementPoint();

                IsLeftMouseButtonPressed = false;
                LeftButtonReleasePoint   = CursorStatementPoint;

                // A committed drag ends the release, so no selection or click is processed for it.
                if (TryCommitDragging())
                {
                    Paint();
                    return;
                }

                if (selectionInProgress)
                {
                    // Without Ctrl in calculation mode, a new selection replaces the old one. The
                    // calculator keys are reset, the current page's computation is cleared and,
                    // for a calculator selection, the calculator too. Then every recorded page is
                    // cleared via ClearSelection.
                    if (keyButtonPress != KeyEvents.Ctrl && CalculationMode)
                    {
                        OnUpdateCalculatorKeys?.Invoke(Key.None, false);
                        DrawablePages[CurrentPage].ClearRunningComputation();
                        if (CurrentEvent == EventType.CalculatorSelection)
                            OnClearCalculator?.Invoke(); 
                        ClearSelection();
                    }

                    if (keyButtonPress == KeyEvents.Ctrl)
                    {
                        // With Ctrl held the selection extends the computation; the callback also
                        // learns whether Shift is held.
                        OnUpdateCalculatorKeys?.Invoke(Key.LeftCtrl, (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
                    }

                    // Cleared before Paint so the selection box disappears from this repaint.
                    selectionInProgress = false;
                    Paint();

                    if (BaseDrawablePages != null && BaseDrawablePages.ContainsKey(CurrentPage))
                    {
                        if (CalculationMode && BaseDrawablePages[calculationSelectionPage] != null)
                        {
                            // The flag tells the page whether this selection belongs to an edit of
                            // an existing calculation.
                            DrawablePages[calculationSelectionPage].AddSelectionToRunningComputation(CurrentEvent == EventType.ExecuteEditCalculation);
                            if (CurrentEvent == EventType.CalculatorSelection)
                                OnUpdateCalculator.Invoke(DrawablePages[calculationSelectionPage].GetCurrentSelectedIndexes().ToList());
                            Paint();
                            PagesWithComputation.Add(calculationSelectionPage);
                        }

                        // Fires after each completed selection on a known page, whether or not
                        // calculation mode is on.
                        OnSelectingFindings?.Invoke(CursorStatementPoint, true);
                    }

                    return;
                }

                // A release that was neither a drag nor a selection is treated as a primary click
                // at the cursor.
                OnPrimaryClick?.Invoke(CursorStatementPoint);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so a failing callback does not propagate
                // into the mouse handling.
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $HandleLeftButtonRelease", ex));
            }
        }

        public void ClearSelection()
        {
            try
            {
                // Clears every recorded page but keeps the list, so the same pages are cleared
                // again next time.
                foreach (var pageNumber in PagesWithComputation)
                {
                    DrawablePages[pageNumber].ClearRunningComputation();
                }

                Paint();
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $ClearSelection", ex));
            }

        }
        private StatementSelectionBox GetStatementSelectionBox()
        {
            if (!selectionInProgress)
                return null;

            // Page 0 is treated as having no valid press point.
            if (LeftButtonPressedPoint.Equals(null) || LeftButtonPressedPoint.Page == 0)
                return null;

            // Selection is in progress at this point, so rp is the cursor point.
            var rp = selectionInProgress ? CursorStatementPoint : LeftButtonReleasePoint;
            // The corners are normalized so the box works in any drag direction: a press at
            // (100,50) with the cursor at (40,80) gives left 40, top 50, width 60, height 30.
            var top = LeftButtonPressedPoint.Y < rp.Y ? LeftButtonPressedPoint.Y : rp.Y;
            var left = LeftButtonPressedPoint.X < rp.X ? LeftButtonPressedPoint.X : rp.X;
            var bottom = LeftButtonPressedPoint.Y > rp.Y ? LeftButtonPressedPoint.Y : rp.Y;
            var right = LeftButtonPressedPoint.X > rp.X ? LeftButtonPressedPoint.X : rp.X;

            var selectionRectangle = new RectangleF((float)left, (float)top, (float)(right - left), (float)(bottom - top));
            
            // The box belongs to the page where the press started and carries the calculation-mode
            // flag.
            return drawableItemsFactory.CreateStatementSelectionBox(LeftButtonPressedPoint.Page, selectionRectangle, CalculationMode);
        }

        protected override bool RequiresRepaint()
        {
            if (base.RequiresRepaint())
                return true;

            // Turning selectionInProgress on here is what makes BeforePaint start building a box
            // on the next paint.
            if (IsLeftMouseButtonPressed && MouseMovedEnoughDistanceForDragOrSelect())
            {
                selectionInProgress = true;
                return true;
            }

            return false;
        }

        protected override List<IDrawableShape> RenderInteractivePage(int pageNumber)
        {
            var shapesToRender = new List<IDrawableShape>();
            if (!DrawablePages.TryGetValue(pageNumber, out IDrawablePage page))
                return shapesToRender;

            // Only the page where the drag started moves its selected items.
            if (DraggingInProgress && page.PageNumber == LeftButtonPressedPoint.Page)
            {
                var tickmarksBounds = page.GetSelectedTickmarksBoundingBox();
                var pageBounds = LastClickedPageBounds;
                committedDragPoint = LastCommittedDragPoint;

                // The offset is measured from the last committed point, not from the press, so
                // each frame moves items by the increment since the previous frame.
                var offsetX = (float)(CursorStatementPoint.X - committedDragPoint.X);
                var offsetY = (float)(CursorStatementPoint.Y - committedDragPoint.Y);

                // When there are no selected tickmark bounds, no clamping is done.
                if (tickmarksBounds != RectangleF.Empty)
                {
                    // An axis whose move would push the tickmarks off the page is dropped for this
                    // frame while the other axis still moves. Bounds X=10 and Width=50 with
                    // offsetX=-15 give 10-15<0, so offsetX becomes 0.
                    if (tickmarksBounds.X + offsetX < 0 || tickmarksBounds.X + tickmarksBounds.Width + offsetX > pageBounds.Width)
                        offsetX = 0;

                    if (tickmarksBounds.Y + offsetY < 0 || tickmarksBounds.Y + tickmarksBounds.Height + offsetY > pageBounds.Height)
                        offsetY = 0;
                }


                // Only the applied offset advances the committed point, so a blocked axis does not
                // build up hidden movement.
                committedDragPoint.X += offsetX;
                committedDragPoint.Y += offsetY;

                // Written back so the next frame measures from where the items actually are.
                LastCommittedDragPoint = committedDragPoint;

                page.RequestToDragSelectedItems(offsetX, offsetY);
            }
            else
            {
                // The box selects only on its own page, and that page is remembered for the
                // release step.
                if (statementSelectionBox != null && statementSelectionBox.PageNumber == page.PageNumber)
                {
                    calculationSelectionPage = page.PageNumber;
                    page.SelectItems(statementSelectionBox.LocationBox, CalculationMode);
                }
            }

            // Hover is updated only when idle, with the cursor on this page and no calculation
            // being edited.
            if (!DraggingInProgress && !selectionInProgress && CursorStatementPoint.Page == page.PageNumber && CurrentEvent != EventType.ExecuteEditCalculation)
                page.HoverItems(CursorStatementPoint);

            shapesToRender.AddRange(page.RenderPage(false));

            return shapesToRender;
        }

        /// <summary>
        /// Forwards hover changes to the host, passing the cursor point when an item is hovered.
        /// </summary>
        protected override void OnItemHoverChanges(bool hoversItem)
        {
            base.OnItemHoverChanges(hoversItem);
            if (hoversItem)
                OnInteractiveItemHovered?.Invoke(CursorStatementPoint);
            else
                OnInteractiveItemUnhovered?.Invoke();
        }

        private void SetupAutomationCommands()
        {
            // Each command's CanExecute checks for suggestions across the document, optionally
            // filtered by review status.
            ApplyTickmarksCommand = new RelayCommand(() =>
            {
                ApplyAllTickmarks();
            }, () => DocumentHasSuggestions());

            ApplySuggestedCorrectTickmarksCommand = new RelayCommand(() =>
            {
                ApplyCorrectSuggestions();
            }, () => DocumentHasSuggestions(ReviewStatus.Accepted));

            ApplySuggestedIncorrectTickmarksCommand = new RelayCommand(() =>
            {
                ApplyDeclinedSuggestions();
            }, () => DocumentHasSuggestions(ReviewStatus.Declined));
        }

        private void ApplyToPage()
        {
            try
            {
                // The read-only case throws into its own catch, so the attempt is logged as an
                // error instead of invoking the callback.
                if (IsReadOnly)
                    throw new InvalidOperationException("Can't apply tickmark for readonly viewer");
                OnApplyToPage?.Invoke();
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $ApplyToPage", ex));
            }
        }

        private void ApplyAllTickmarks()
        {
            try
            {
                if (IsReadOnly)
                    throw new InvalidOperationException("Can't apply tickmark for readonly viewer");
                // Passes the total suggestion count over all pages.
                OnApplyAllTickmarks?.Invoke(GetSuggestionsCount());
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $ApplyAllTickmarks", ex));
            }
        }

        private void ApplyDeclinedSuggestions()
        {
            try
            {
                if (IsReadOnly)
                    throw new InvalidOperationException("Can't apply tickmark for readonly viewer");
                OnApplyDeclinedSuggestions?.Invoke(GetSuggestionsCount(ReviewStatus.Declined));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $ApplyDeclinedSuggestions", ex));
            }
        }

        private void ApplyCorrectSuggestions()
        {
            try
            {
                if (IsReadOnly)
                    throw new InvalidOperationException("Can't apply tickmark for readonly viewer");
                OnApplyCorrectSuggestions?.Invoke(GetSuggestionsCount(ReviewStatus.Accepted));
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $ApplyCorrectSuggestions", ex));
            }
        }

        private bool DocumentHasSuggestions()
        {
            // The null check is on BaseDrawablePages, which the DrawablePages setter assigns
            // together with the typed map. It returns false before any pages are set.
            if (BaseDrawablePages == null)
                return false;

            foreach (var drawablePage in DrawablePages.Values)
            {
                // Stops at the first page with a positive count.
                if (drawablePage.GetSuggestionCount() > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Status-filtered check behind the correct and declined commands; Accepted backs the
        /// correct one, Declined the incorrect one.
        /// </summary>
        private bool DocumentHasSuggestions(ReviewStatus status)
        {
            if (DrawablePages == null)
                return false;

            foreach (var drawablePage in DrawablePages.Values)
            {
                if (drawablePage.GetSuggestionCount(status) > 0)
                    return true;
            }

            return false;
        }

        private int GetSuggestionsCount()
        {
            // Sums per-page counts; pages with none add zero.
            int count = 0;
            foreach (var drawablePage in DrawablePages.Values)
            {
                count += drawablePage.GetSuggestionCount();
            }

            return count;
        }

        private int GetSuggestionsCount(ReviewStatus reviewStatus)
        {
            int count = 0;
            foreach (var drawablePage in DrawablePages.Values)
            {
                count += drawablePage.GetSuggestionCount(reviewStatus);
            }

            return count;
        }

        public void AddPageForComputation(int page)
        {
            // Adds the page only once, unlike the append done on release.
            if (!PagesWithComputation.Contains(page))
                PagesWithComputation.Add(page);
        }
    }
}
