/*
 * Extends the reference viewer with rubber-band selection, drag movement bounded to the page, and
 * a callback carrying the center point after each repaint. When the pressed cursor passes the
 * threshold and the base checks do not start a drag or report a hover change, RequiresRepaint
 * starts a selection. Each Paint then builds a box from the press point to the cursor in
 * BeforePaint, draws it on the press page, and lets that page select the items inside during
 * rendering. Release ends the drag, or ends the selection and raises OnSelectingFindings, or
 * reports a plain click. SkipScrollPositionChanged suppresses the callback for one Paint.
 */
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Services.Logging;
using ObreLix.Events;
using ObreLix.Models.Enum;
using ObreLix.Views.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using Debugger = System.Diagnostics.Debugger;
using ObreLix.Models.Drawing;
using Microsoft.FeatureManagement;

namespace ObreLix.ViewModels.Controls.DocumentViewer
{
    public class SyncStatementViewerViewModel: ReferenceStatementViewerViewModel
    {
        #region Properties

        /// <summary>
        /// Receives this viewer and its center point after each Paint unless skipped; may be null.
        /// </summary>
        private readonly Action<SyncStatementViewerViewModel, StatementPoint> onScrollPositionChanged;
        /// <summary>
        /// Set by RequiresRepaint when a pressed cursor passes the threshold, cleared on release;
        /// while true, hover updates pause and a selection box is built.
        /// </summary>
        private bool selectionInProgress;
        /// <summary>
        /// Rebuilt on every interactive BeforePaint; null when no selection is running.
        /// </summary>
        private StatementSelectionBox statementSelectionBox;
        /// <summary>
        /// Working copy of the drag anchor while a bounded move is computed.
        /// </summary>
        private StatementPoint committedDragPoint;
        private readonly IDrawableItemsFactory drawableItemsFactory;
        /// <summary>
        /// One-shot flag: the next Paint skips the callback and resets it.
        /// </summary>
        public bool SkipScrollPositionChanged { get; set; }

        #endregion

        #region Constructor

        public SyncStatementViewerViewModel(Action<SyncStatementViewerViewModel, StatementPoint> _onScrollPositionChanged, IDrawableItemsFactory _drawableItemsFactory, IFeatureManager _featureManager, ILogger _logger) : base(_featureManager, _logger) 
        {
            onScrollPositionChanged = _onScrollPositionChanged;
            drawableItemsFactory = _drawableItemsFactory;
        }
        #endregion

        #region Overriden methods

        protected override List<IDrawableShape> BeforePaint()
        {
            if(IsReadOnly)
            {
                return new List<IDrawableShape>();
            }

            List<IDrawableShape> shapes = new List<IDrawableShape>();
            
            // The box is rebuilt before any page renders so RenderInteractivePage uses the current
            // one; it is drawn only when the current page has a drawable and the cursor is still
            // on the page where the press began.
            statementSelectionBox = GetStatementSelectionBox();

            if (statementSelectionBox != null && selectionInProgress && DrawablePages != null && DrawablePages.TryGetValue(CurrentPage, out IBaseDrawablePage drawablePage))
            {
                if (LeftButtonPressedPoint.Page != CursorStatementPoint.Page) 
                    return shapes;

                shapes.Add(statementSelectionBox);
            }

            return shapes;
        }

        protected override List<IDrawableShape> RenderInteractivePage(int pageNumber)
        {
            List<IDrawableShape> shapes = new List<IDrawableShape>();

            // If the page could not be retrieved, return no shapes
            if (!DrawablePages.TryGetValue(pageNumber, out IBaseDrawablePage drawablePage))
                return shapes;

            // Unlike the base viewer, the drag applies to the page where the press began, not the
            // cursor's page.
            if (DraggingInProgress && drawablePage.PageNumber == LeftButtonPressedPoint.Page)
            {
                RectangleF boundingBox = drawablePage.GetSelectedTickmarksBoundingBox();

                RectangleF bounds = LastClickedPageBounds;

                committedDragPoint = LastCommittedDragPoint;

                float moveByX = (float)(CursorStatementPoint.X - committedDragPoint.X);
                float moveByY = (float)(CursorStatementPoint.Y - committedDragPoint.Y);

                // An axis is frozen when the move would push the selected tickmarks' bounding box
                // past the page, e.g. box X 580, width 30, page width 600 and moveByX 5 give 615 >
                // 600, so X stays while Y may still move.
                if (boundingBox != Rectangle.Empty)
                {
                    if (boundingBox.X + moveByX < 0 ||
                        boundingBox.X + boundingBox.Width + moveByX > bounds.Width)
                    {
                        moveByX = 0;
                    }

                    if (boundingBox.Y + moveByY < 0 ||
                        boundingBox.Y + boundingBox.Height + moveByY > bounds.Height)
                    {
                        moveByY = 0;
                    }
                }

                // Only the allowed movement advances the anchor, so a frozen axis keeps measuring
                // from its old position on the next repaint; the setter also clamps it to the
                // page.
                committedDragPoint.X += moveByX;
                committedDragPoint.Y += moveByY;
                LastCommittedDragPoint = committedDragPoint;

                drawablePage.RequestToDragSelectedItems(moveByX, moveByY);

            }
            else if (statementSelectionBox != null && statementSelectionBox.PageNumber == drawablePage.PageNumber)
            {
                // A page holding the selection box selects the items inside it, passing
                // calculation mode along.
                drawablePage.SelectItems(statementSelectionBox.LocationBox, CalculationMode);
            }

            // Hover updates only when neither dragging nor selecting, and only on the cursor's
            // page.
            if (!DraggingInProgress && !selectionInProgress && CursorStatementPoint.Page == drawablePage.PageNumber)
                drawablePage.HoverItems(CursorStatementPoint);

            shapes.AddRange(drawablePage.RenderPage(false));

            return shapes;
        }        

        protected override bool RequiresRepaint()
        {
            // Base checks go first, so a press over a draggable item starts a drag, and a hover
            // change alone triggers a repaint, before a selection is considered.
            if (base.RequiresRepaint())
                return true;

            if (IsLeftMouseButtonPressed && MouseMovedEnoughDistanceForDragOrSelect())
            {
                selectionInProgress = true;
                return true;
            }

            return false;
        }

        public override void Paint()
        {
            // Pages are painted before the callback so it sees the center point after the repaint.
            base.Paint();

            if (SkipScrollPositionChanged)
            {
                SkipScrollPositionChanged = false;
                return;
            }

            onScrollPositionChanged?.Invoke(this, CenterStatementPoint);
        }

        protected override void HandleLeftButtonRelease()
        {
            try
            {
                IsLeftMouseButtonPressed = false;
                LeftButtonReleasePoint = CursorStatementPoint;

                if (TryCommitDragging())
                {
                    Paint();
                    return;
                }

                // Clearing the flag before repainting makes the box disappear and hovering resume;
                // findings are raised only when the current page has a drawable.
                if (selectionInProgress)
                {
                    selectionInProgress = false;
                    Paint();

                    if (BaseDrawablePages != null && BaseDrawablePages.ContainsKey(CurrentPage))
                    {
                        OnSelectingFindings?.Invoke(CursorStatementPoint, true);
                    }

                    return;
                }

                OnPrimaryClick?.Invoke(CursorStatementPoint);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(HandleLeftButtonRelease)}", ex));
            }
        }
        #endregion

        #region Public Methods
        public void RemoveSelection()
        {
            // A center point on page 0 or below clears nothing.
            if (CenterStatementPoint.Page > 0 && DrawablePages != null && DrawablePages.TryGetValue(CenterStatementPoint.Page, out IBaseDrawablePage drawablePage))
            {
                drawablePage.ClearSelectedItem();
                Refresh();
            }


        }

        /// <summary>
        /// Detects whether a Ctrl key is pressed, which tells whether multiselect has to be turned on or not.
        /// </summary>
        /// <returns>True if multiselect has to be turned on.</returns>
        public virtual bool IsCtrlPressed()
        {
            // Reads the live keyboard state, independent of the key stored in keyButtonPress.
            return System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
                    || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
        }

        /// <summary>
        /// This override method helps to detect control key press.
        /// </summary>
        /// <param name="key">key event.</param>
        protected override void HandleKeyButtonPressCommand(KeyEvents key)
        {
            // The stored key makes SetDraggableItemUnderCursor skip draggable picking while Ctrl
            // was the last key.
            keyButtonPress = key;
        }
        #endregion

        /// <summary>
        /// Orders the press point and cursor into a top-left origin and positive size, e.g. press
        /// (200,80) and cursor (150,120) give a box at (150,80) sized 50 by 40; no box without a
        /// running selection or when the press page is 0.
        /// </summary>
        private StatementSelectionBox GetStatementSelectionBox()
        {
            if (!this.selectionInProgress)
            {
                return null;
            }

            if (this.LeftButtonPressedPoint.Equals(null) || this.LeftButtonPressedPoint.Page == 0)
            {
                return null;
            }

            StatementPoint cursorPoint = selectionInProgress ? this.CursorStatementPoint : this.LeftButtonReleasePoint;

            double topLeftY = this.LeftButtonPressedPoint.Y < cursorPoint.Y ? this.LeftButtonPressedPoint.Y : cursorPoint.Y;
            double topLeftX = this.LeftButtonPressedPoint.X < cursorPoint.X ? this.LeftButtonPressedPoint.X : cursorPoint.X;
            double bottomRightY = this.LeftButtonPressedPoint.Y > cursorPoint.Y ? this.LeftButtonPressedPoint.Y : cursorPoint.Y;
            double bottomRightX = this.LeftButtonPressedPoint.X > cursorPoint.X ? this.LeftButtonPressedPoint.X : cursorPoint.X;

            RectangleF locationBox = new RectangleF((float)topLeftX, (float)topLeftY, (float)(bottomRightX - topLeftX), (float)(bottomRightY - topLeftY));
            return this.drawableItemsFactory.CreateStatementSelectionBox(this.LeftButtonPressedPoint.Page, locationBox, this.CalculationMode);
        }
    }
}
