/*
 * Turns mouse input on the referenced statement document into hover, selection and drag actions on
 * per-page drawables, and paints the visible pages either read-only or interactively. A left press
 * records the press point, seeds the clamped drag anchor, clears the previous centered selection
 * and asks the cursor's page to pick a draggable item under the cursor. Once the pressed cursor
 * moves more than one unit over such an item, RequiresRepaint turns dragging on, and each repaint
 * moves the selected items by the distance since the last anchor. Releasing commits the drag on
 * the page; a release that ends no drag is reported through OnPrimaryClick instead.
 */
using QualeZo.Models;
using ObreLix.Events;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.Enum;
using ObreLix.Services;
using ObreLix.Services.Logging;
using ObreLix.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ObreLix.Models.Drawing;
using System.IO;
using System.Windows.Controls;
using Debugger = System.Diagnostics.Debugger;
using Microsoft.FeatureManagement;

namespace ObreLix.ViewModels.Controls.DocumentViewer
{
    /// <summary>
    /// Viewmodel that is used in the viewer that opens the initial/referenced document like the financial statements customer provides
    /// </summary>
    public class ReferenceStatementViewerViewModel : StatementViewerViewModel
    {
        /// <summary>
        /// Set on left press and cleared on release; together with DraggableItemUnderCursor and the
        /// movement threshold it decides when dragging starts.
        /// </summary>
        protected bool IsLeftMouseButtonPressed = false;
        
        /// <summary>
        /// Cursor position captured at left press; the drag threshold and the same-page check for
        /// committing a drag both measure against it.
        /// </summary>
        protected StatementPoint LeftButtonPressedPoint;
        
        /// <summary>
        /// Cursor position at left release; reset to default on each new press and on right
        /// release.
        /// </summary>
        protected StatementPoint LeftButtonReleasePoint;
        
        /// <summary>
        /// Turned on by RequiresRepaint and off by TryCommitDragging; while true, interactive
        /// rendering moves the selected items instead of updating hover.
        /// </summary>
        protected bool DraggingInProgress;
        
        /// <summary>
        /// True when the press landed on an item the page could select for dragging; dragging
        /// cannot start without it.
        /// </summary>
        protected bool DraggableItemUnderCursor;
        
        /// <summary>
        /// Last key passed to the key handler; when it is Ctrl, no draggable item is picked on
        /// press or right release.
        /// </summary>
        protected KeyEvents keyButtonPress;

        /// <summary>
        /// Raised on a left release that did not end a drag, with the cursor point.
        /// </summary>
        public Action<StatementPoint> OnPrimaryClick;

        /// <summary>
        /// Raised on right release outside edit-calculation mode, after the draggable item under
        /// the cursor is re-picked.
        /// </summary>
        public Action<StatementPoint> OnSecondaryClick;

        /// <summary>
        /// Invoked by SyncStatementViewerViewModel when a rubber-band selection ends; this class
        /// never raises it.
        /// </summary>
        public Func<StatementPoint, bool, bool> OnSelectingFindings;

        public Action<ReviewItem> OnOpenFlyoutNextToReviewItem;

        private bool fileDropdownComboBoxEnabled;
        
        /// <summary>
        /// Is the file combo box enabled for users to change between all documents or not.
        /// </summary>
        public bool FileDropdownComboBoxEnabled 
        { 
            get => fileDropdownComboBoxEnabled;
            set => SetProperty(ref fileDropdownComboBoxEnabled, value);
        }

        private bool isLoading;

        private StatementPoint lastCommittedDragPoint;

        /// <summary>
        /// Public view of the base class's page dictionary, keyed by page number; assigning the
        /// instance already held does nothing.
        /// </summary>
        public Dictionary<int, IBaseDrawablePage> DrawablePages
        {
            get => BaseDrawablePages;
            set
            {
                if (value == BaseDrawablePages)
                {
                    return;
                }

                BaseDrawablePages = value;
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                // While loading, the file dropdown is disabled and the search box is closed;
                // clearing the flag re-enables the dropdown but leaves the search box as it is.
                SetProperty(ref isLoading, value);
                FileDropdownComboBoxEnabled = !value;
                if (value == true)
                {
                   SearchBoxOpen = !value;
                }
            }
        }

        /// <summary>
        /// Last/recently committed mouse drag point.
        /// A point at which the mouse is released after dragging is made/stopped.
        /// </summary>
        public StatementPoint LastCommittedDragPoint
        {
            get => lastCommittedDragPoint;
            set
            {
                // Each coordinate is clamped into the last clicked page's bounds, e.g. on a page
                // 600 wide an X of -5 becomes 0 and 650 becomes 600, so drag deltas never come
                // from a point off the page.
                if (value.X < 0)
                {
                    value.X = 0;
                }
                else if (value.X > LastClickedPageBounds.Width)
                {
                    value.X = LastClickedPageBounds.Width;
                }

                if (value.Y < 0)
                {
                    value.Y = 0;
                }
                else if (value.Y > LastClickedPageBounds.Height)
                {
                    value.Y = LastClickedPageBounds.Height;
                }

                lastCommittedDragPoint = value;
            }
        }

        public ReferenceStatementViewerViewModel(IFeatureManager _featureManager, ILogger _logger) : base(_featureManager, _logger) { }

        /// <summary>
        /// This viewer draws no overlay shapes ahead of the pages.
        /// </summary>
        protected override List<IDrawableShape> BeforePaint()
        {
            return new List<IDrawableShape>();
        }

        /// <summary>
        /// Called by Paint once per visible page; read-only mode renders without touching hover or
        /// drag state.
        /// </summary>
        protected override List<IDrawableShape> PaintOnPage(int pageNumber)
        {
            if (IsReadOnly)
                return RenderReadOnlyPage(pageNumber);

            return RenderInteractivePage(pageNumber);
        }

        public void UpdateDocument(Stream documentByteStream)
        {
            // A null stream is ignored and the current document kept; otherwise the stream is
            // stored and the pages repainted if any exist.
            if (documentByteStream == null) return;

            DocumentByteStream = documentByteStream;
            Refresh();
        }        

        public void ScrollAndSelect(ReviewItem item)
        {
            // Acts only when the item's target page has a drawable; that page selects the item and
            // returns the point to center on.
            if (BaseDrawablePages != null && BaseDrawablePages.TryGetValue(item.Target.PageNumber, out IBaseDrawablePage drawablePage))
            {
                CenterStatementPoint = drawablePage.SelectReviewItem(item);
                Refresh();
            }   
        }

        public void ScrollAndSelect(StatementPoint statementPoint)
        {
            // Unlike the review-item overload, the center point is set even when its page has no
            // drawable; selection and repaint happen only when it has one.
            CenterStatementPoint = statementPoint;

            if (BaseDrawablePages != null && BaseDrawablePages.TryGetValue(statementPoint.Page, out IBaseDrawablePage drawablePage))
            {
                drawablePage.SelectReviewItem(statementPoint);
                Refresh();
            }
        }

        /// <summary>
        /// Repaints only when page drawables exist; an exception from painting is logged rather
        /// than thrown.
        /// </summary>
        public virtual void Refresh()
        {
            try
            {
                if (BaseDrawablePages != null && BaseDrawablePages.Any())
                {
                    Paint();
                }
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(Refresh)}", ex));
            }
        }

        /// <summary>
        /// The press point and drag anchor are set before anything else so a later drag measures
        /// from here; the old centered selection is cleared before the page picks a draggable item,
        /// so on the same page the new pick is not wiped afterwards.
        /// </summary>
        protected override void HandleLeftButtonPressCommand()
        {
            IsLeftMouseButtonPressed = true;
            LeftButtonPressedPoint = CursorStatementPoint;
            LastCommittedDragPoint = CursorStatementPoint;

            LeftButtonReleasePoint = default;
            ClearCenterStatementPoint();

            SetDraggableItemUnderCursor();

            Paint();
        }

        /// <summary>
        /// Method that gets triggered when page is changed from the UI.
        /// </summary>
        public override void OnPageChanged()
        {
        }

        /// <summary>
        /// Returns true whenever a drag was running, even if the release lands on another page; the
        /// page commits the move only when release and press share a page that has a drawable. Both
        /// drag flags reset either way.
        /// </summary>
        protected bool TryCommitDragging()
        {
            if (DraggingInProgress)
            {
                if(DrawablePages.TryGetValue(CursorStatementPoint.Page, out IBaseDrawablePage drawablePage) &&
                    CursorStatementPoint.Page == LeftButtonPressedPoint.Page)
                    drawablePage.CommitDragging();

                DraggableItemUnderCursor = false;
                DraggingInProgress = false;
                return true;
            }

            return false;
        }

        protected override void HandleLeftButtonRelease()
        {
            IsLeftMouseButtonPressed = false;
            LeftButtonReleasePoint = CursorStatementPoint;

            // A release that ends a drag repaints and is not treated as a click.
            if (TryCommitDragging())
            {
                Paint();
                return;
            }

            OnPrimaryClick?.Invoke(CursorStatementPoint);
        }

        /// <summary>
        /// Keys are ignored here, so keyButtonPress keeps whatever value it already has in this
        /// class.
        /// </summary>
        protected override void HandleKeyButtonPressCommand(KeyEvents key)
        {
        }

        protected override void HandleRightMouseReleaseCommand()
        {
            // During edit calculation a right release leaves selection and draggable state alone;
            // the stored press and release points are reset in every case.
            if (CurrentEvent != EventType.ExecuteEditCalculation)
            {
                ClearCenterStatementPoint();
                SetDraggableItemUnderCursor();
                OnSecondaryClick?.Invoke(CursorStatementPoint);
            }

            LeftButtonPressedPoint = default;
            LeftButtonReleasePoint = default;
        }

        private void SetDraggableItemUnderCursor()
        {
            // Falls back to false during edit calculation, when Ctrl is the last key, or when the
            // cursor's page has no drawable.
            if (CurrentEvent != EventType.ExecuteEditCalculation &&
                keyButtonPress != KeyEvents.Ctrl && 
                DrawablePages.TryGetValue(CursorStatementPoint.Page, out IBaseDrawablePage drawablePage))
                DraggableItemUnderCursor = drawablePage.TrySelectDraggableItemUnderCursor();
            else
                DraggableItemUnderCursor = false;
        }

        /// <summary>
        /// Clears the selection on the page of the current center point, not the cursor's page, and
        /// leaves it untouched during edit calculation.
        /// </summary>
        public void ClearCenterStatementPoint()
        {
            if (CurrentEvent == EventType.ExecuteEditCalculation)
            {
                return;
            }
            if (BaseDrawablePages != null && BaseDrawablePages.TryGetValue(CenterStatementPoint.Page, out IBaseDrawablePage baseDrawable))
            { 
              baseDrawable.ClearSelectedItem();
            }
        }

        protected virtual List<IDrawableShape> RenderInteractivePage(int pageNumber)
        {
            List<IDrawableShape> shapes = new List<IDrawableShape>();

            if (BaseDrawablePages.TryGetValue(pageNumber, out IBaseDrawablePage drawablePage))
            {
                // Only the cursor's page takes the drag; every other page, or any page when no
                // drag runs, just updates its hover state.
                if (DraggingInProgress && drawablePage.PageNumber == CursorStatementPoint.Page)
                {
                    // The items move by the change from the old anchor to the clamped cursor, e.g.
                    // anchor (100,50) and cursor (104,47) move them by (4,-3); advancing the
                    // anchor makes the next repaint move only by new motion.
                    StatementPoint previousDragPoint = LastCommittedDragPoint;
                    LastCommittedDragPoint = CursorStatementPoint;
                    drawablePage.RequestToDragSelectedItems((float)(LastCommittedDragPoint.X - previousDragPoint.X), (float)(LastCommittedDragPoint.Y - previousDragPoint.Y));
                }
                else
                    drawablePage.HoverItems(CursorStatementPoint);

                shapes.AddRange(drawablePage.RenderPage(false));
            }

            return shapes;
        }

        /// <summary>
        /// A missing page yields no shapes; the page renders in its read-only form.
        /// </summary>
        protected virtual List<IDrawableShape> RenderReadOnlyPage(int pageNumber)
        {
            List<IDrawableShape> shapes = new List<IDrawableShape>();

            if (BaseDrawablePages.TryGetValue(pageNumber, out IBaseDrawablePage drawablePage))
                shapes.AddRange(drawablePage.RenderPage(true));

            return shapes;
        }

        protected override bool RequiresRepaint()
        {
            // Dragging starts only when the button is held, the cursor has passed the threshold
            // and the press landed on a draggable item; otherwise the base hover-change check
            // decides.
            if (IsLeftMouseButtonPressed && MouseMovedEnoughDistanceForDragOrSelect() && DraggableItemUnderCursor)
            {
                DraggingInProgress = true;
                return true;
            }

            return base.RequiresRepaint();
        }

        protected bool MouseMovedEnoughDistanceForDragOrSelect()
        {
            // Movement must exceed one unit on either axis, e.g. from (10,10) to (11,10) is not
            // enough but (12,10) is.
            return Math.Abs(LeftButtonPressedPoint.X - CursorStatementPoint.X) > 1 || Math.Abs(LeftButtonPressedPoint.Y - CursorStatementPoint.Y) > 1;
        }
    }
}
