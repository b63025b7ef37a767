/*
 * Hosts a Windows Forms PDF viewer inside a WPF user control and exposes its state through
 * dependency properties for binding. A non-null DocumentByteStream creates the viewer on first
 * use, wires its mouse, key, paint, resize and scroll events, and loads the document; most page,
 * center, mouse-move and paint handling waits until then. Viewer events flow out as bound commands
 * and as written-back properties such as CurrentPage, VisiblePages, CenterDocumentPosition and
 * StatementPointUnderCursor. Bound inputs such as zoom, rotation, center and shape lists flow in
 * through change callbacks. Shapes are painted over the pages during the viewer's Paint event, and
 * scrollbar highlights are drawn into a separate panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using ObreLix.Drawing;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.Enum;
using ObreLix.Resources.Extensions;
using ObreLix.Services;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using Point = System.Drawing.Point;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using Keys = System.Windows.Forms.Keys;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace ObreLix.Views.Controls.DocumentViewer {
    public partial class PdfStatementViewer : UserControl
    {
        /// <summary>
        /// Written by UpdateVisiblePages as a fresh list each time the view is recomputed; it binds
        /// two-way by default, but no callback here reacts to values written from outside.
        /// </summary>
        public static readonly DependencyProperty VisiblePagesProperty =
            DependencyProperty.Register("VisiblePages", typeof(List<int>), typeof(PdfStatementViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public List<int> VisiblePages
        {
            get { return (List<int>) GetValue(VisiblePagesProperty); }
            set { SetValue(VisiblePagesProperty, value); }
        }

        /// <summary>
        /// Set on each left mouse press to the bounds of the page under the cursor, as computed by
        /// GetPageBounds.
        /// </summary>
        public static readonly DependencyProperty LastClickedPageBoundsProperty =
            DependencyProperty.Register("LastClickedPageBounds", typeof(RectangleF), typeof(PdfStatementViewer), new FrameworkPropertyMetadata(default(RectangleF), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public RectangleF LastClickedPageBounds
        {
            get { return (RectangleF) GetValue(LastClickedPageBoundsProperty); }
            set { SetValue(LastClickedPageBoundsProperty, value); }
        }

        /// <summary>
        /// Setting a non-null stream loads it into the viewer through OnDocumentByteStreamChanged;
        /// assigning the same stream instance again does nothing.
        /// </summary>
        public static readonly DependencyProperty DocumentByteStreamDependencyProperty =
            DependencyProperty.Register("DocumentByteStream", typeof(Stream), typeof(PdfStatementViewer), new PropertyMetadata(null, OnDocumentByteStreamChanged));

        public Stream DocumentByteStream
        {
            get { return (Stream) GetValue(DocumentByteStreamDependencyProperty); }
            set { SetValue(DocumentByteStreamDependencyProperty, value); }
        }

        /// <summary>
        /// Created lazily on the first document load, so it is null until then; callbacks that
        /// check it for null return early before that load.
        /// </summary>
        private DevExpress.XtraPdfViewer.PdfViewer PdfViewer;
        /// <summary>
        /// Draws IDrawableShape items onto the page surface; built in SetPdfViewer around a
        /// coordinate converter bound to the viewer.
        /// </summary>
        private PdfDrawer pdfDrawer;
        private ScrollbarDrawer scrollbarDrawer;

        /// <summary>
        /// Set true only after LoadDocument returns; mouse move, paint, page changes and visibility
        /// updates do nothing while it is false.
        /// </summary>
        private bool documentLoaded;

        /// <summary>
        /// Per-step multipliers used by OnZoomFactorChanged: one step down scales the viewer zoom
        /// by 0.8 and one step up by 1.2.
        /// </summary>
        private const float DECREASE_ZOOM_FACTOR_MULTIPLIER = 0.80f;
        private const float INCREASE_ZOOM_FACTOR_MULTIPLIER = 1.20f;

        public PdfStatementViewer()
        {
            InitializeComponent();
            // The scrollbar drawer targets the ScrollBar panel declared in markup, so it can only
            // be built after InitializeComponent.
            this.scrollbarDrawer = new ScrollbarDrawer(this.ScrollBar);
            this.cursorPositionBehavior = new CursorPositionBehavior();
        }

        public static readonly DependencyProperty PaintCommandProperty =
            DependencyProperty.Register("PaintCommand", typeof(ICommand), typeof(UserControl));

        public ICommand PaintCommand
        {
            get { return (ICommand)GetValue(PaintCommandProperty); }
            set { SetValue(PaintCommandProperty, value); }
        }

        public static readonly DependencyProperty LeftMousePressCommandProperty =
            DependencyProperty.Register("LeftMousePressCommand", typeof(ICommand), typeof(UserControl));

        public ICommand LeftMousePressCommand
        {
            get { return (ICommand)GetValue(LeftMousePressCommandProperty); }
            set { SetValue(LeftMousePressCommandProperty, value); }
        }

        public static readonly DependencyProperty KeyPressCommandProperty =
            DependencyProperty.Register("KeyPressCommand", typeof(ICommand), typeof(UserControl));

        public ICommand KeyPressCommand
        {
            get { return (ICommand) GetValue(KeyPressCommandProperty); }
            set { SetValue(KeyPressCommandProperty, value); }
        }

        public static readonly DependencyProperty RightMousePressCommandProperty =
            DependencyProperty.Register("RightMousePressCommand", typeof(ICommand), typeof(UserControl));

        public ICommand RightMousePressCommand
        {
            get { return (ICommand)GetValue(RightMousePressCommandProperty); }
            set { SetValue(RightMousePressCommandProperty, value); }
        }

        public static readonly DependencyProperty LeftMouseReleaseCommandProperty =
            DependencyProperty.Register("LeftMouseReleaseCommand", typeof(ICommand), typeof(UserControl));

        public ICommand LeftMouseReleaseCommand
        {
            get { return (ICommand)GetValue(LeftMouseReleaseCommandProperty); }
            set { SetValue(LeftMouseReleaseCommandProperty, value); }
        }

        public static readonly DependencyProperty RightMouseReleaseCommandProperty =
            DependencyProperty.Register("RightMouseReleaseCommand", typeof(ICommand), typeof(UserControl));

        public ICommand RightMouseReleaseCommand
        {
            get { return (ICommand)GetValue(RightMouseReleaseCommandProperty); }
            set { SetValue(RightMouseReleaseCommandProperty, value); }
        }

        public static readonly DependencyProperty DrawableItemsProperty =
            DependencyProperty.Register("DrawableItems", typeof(List<IDrawableShape>), typeof(PdfStatementViewer), new PropertyMetadata(null, OnDrawableItemsChanged));

        public List<IDrawableShape> DrawableItems
        {
            get { return (List<IDrawableShape>) GetValue(DrawableItemsProperty); }
            set { SetValue(DrawableItemsProperty, value); }
        }

        public static readonly DependencyProperty ScrollbarDrawableItemsProperty =
            DependencyProperty.Register("ScrollbarDrawableItems", typeof(List<ScrollbarHighlight>), typeof(PdfStatementViewer), new PropertyMetadata(null, OnScrollbarDrawableItemsChanged));

        public List<ScrollbarHighlight> ScrollbarDrawableItems
        {
            get { return (List<ScrollbarHighlight>)GetValue(ScrollbarDrawableItemsProperty); }
            set { SetValue(ScrollbarDrawableItemsProperty, value); }
        }

        /// <summary>
        /// Ignores values that are not a shape list, including null, and does nothing until the
        /// viewer exists. The skip flag makes the next paint redraw the shapes without executing
        /// PaintCommand. The page number is reapplied from CurrentPage before Refresh forces that
        /// paint.
        /// </summary>
        private static void OnDrawableItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue) return;
            if (!(e.NewValue is List<IDrawableShape>)) return;
            var viewer = d as PdfStatementViewer;
            if(viewer == null) return;
            if (viewer.PdfViewer == null) return;
            viewer.skipPaintCommand = true;
            viewer.PdfViewer.CurrentPageNumber = viewer.CurrentPage;
            viewer.PdfViewer.Refresh();
        }

        /// <summary>
        /// Each non-null list clears the panel and lets every highlight draw itself through
        /// scrollbarDrawer; a null list leaves the existing highlights in place.
        /// </summary>
        private static void OnScrollbarDrawableItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as PdfStatementViewer;
            if (viewer == null) return;
            var scrollbarHighlights = e.NewValue as List<ScrollbarHighlight>;
            if (scrollbarHighlights == null) return;
            
            viewer.ScrollBar.Children.Clear();
            foreach (var scrollbarHighlight in scrollbarHighlights)
            {
                scrollbarHighlight.Draw(viewer.scrollbarDrawer);
            }
        }

        /// <summary>
        /// Updated on each mouse move once a document is loaded, in page coordinates adjusted for
        /// the page rotation.
        /// </summary>
        public static readonly DependencyProperty StatementPointUnderCursorProperty =
            DependencyProperty.Register("StatementPointUnderCursor", typeof(StatementPoint), typeof(PdfStatementViewer), new FrameworkPropertyMetadata(default(StatementPoint), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public StatementPoint StatementPointUnderCursor
        {
            get { return (StatementPoint) GetValue(StatementPointUnderCursorProperty); }
            set { SetValue(StatementPointUnderCursorProperty, value); }
        }

        public static readonly DependencyProperty CenterDocumentPositionProperty =
            DependencyProperty.Register("CenterDocumentPosition", typeof(StatementPoint), typeof(PdfStatementViewer), new FrameworkPropertyMetadata(default(StatementPoint), OnCenterPositionChanged) {BindsTwoWayByDefault = true});

        /// <summary>
        /// Scrolls the viewer so the given page point sits in the vertical middle of the client
        /// area; pages below 1 or beyond the page count are ignored.
        /// </summary>
        private static void OnCenterPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue) return;
            
            var viewer = d as PdfStatementViewer;
            if (viewer == null) return;

            StatementPoint centerPosition;
            if (e.NewValue is StatementPoint) centerPosition = (StatementPoint)e.NewValue;
            else return;
            
            if (centerPosition.Page < 1) return;
            if (viewer.PdfViewer == null || centerPosition.Page > viewer.PdfViewer.PageCount) return;
            var pageInfo = viewer.PdfViewer.GetPageInfo(centerPosition.Page);
            var pageCropBox = pageInfo.CropBox;
            // StatementPoint Y counts down from the crop box top, while PDF Y grows upward, so the
            // page Y is Top minus Y; a top of 792 and Y of 100 give a PDF Y of 692.
            var pdfDocPosition = new PdfDocumentPosition(centerPosition.Page, new PdfPoint(centerPosition.X, pageCropBox.Top - centerPosition.Y));
            var clientPoint = viewer.PdfViewer.GetClientPoint(pdfDocPosition);
            // Divides the client offset by the zoom scale, then subtracts half the client height
            // in the same units so the point lands mid-view; at zoom 200 the scale is 2, so a
            // client Y of 800 and height 600 give 400 - 150 = 250.
            var scrollToY = (int) (clientPoint.Y / (viewer.PdfViewer.ZoomFactor * 0.01) - viewer.PdfViewer.ClientRectangle.Height / (viewer.PdfViewer.ZoomFactor * 0.01) / 2);
            
            viewer.PdfViewer.ScrollVertical(scrollToY);
            
            // When the value came from UpdateCentralPoint, the flag is consumed and visibility is
            // not recomputed, since that would compute and assign the center again.
            if (viewer.centerPointSetFromView)
            {
                viewer.centerPointSetFromView = false;
                return;
            }
            viewer.UpdateVisibilityProperties();
        }

        public StatementPoint CenterDocumentPosition
        {
            get { return (StatementPoint) GetValue(CenterDocumentPositionProperty);}
            set { SetValue(CenterDocumentPositionProperty, value); }
        }

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(int), typeof(PdfStatementViewer), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentPageChanged));

        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as PdfStatementViewer;
            if(viewer == null) return;
            if (!viewer.documentLoaded) return;
            
            int pageNumber;
            if (e.NewValue is int) pageNumber = (int) e.NewValue;
            else return;
            
            // Pages below 1 are ignored, as are changes arriving before a document is loaded; a
            // valid page moves the viewer and then recomputes visible pages and the center point.
            if(pageNumber < 1) return;
            if(viewer.PdfViewer == null) return;

            viewer.PdfViewer.CurrentPageNumber = pageNumber;
            viewer.UpdateVisibilityProperties();
        }

        public int CurrentPage
        {
            get { return (int) GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public static readonly DependencyProperty RotationAngleDependencyProperty =
            DependencyProperty.Register("RotationAngle", typeof(int), typeof(PdfStatementViewer), new PropertyMetadata(0, OnRotationAngleChanged));

        /// <summary>
        /// Applied only when the viewer exists; a value set earlier is copied onto the viewer when
        /// OnDocumentByteStreamChanged creates it.
        /// </summary>
        private static void OnRotationAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as PdfStatementViewer;
            if (viewer == null) return;
            int rotationAngle;

            if (e.NewValue is int) rotationAngle = (int)e.NewValue;
            else return;
            if (viewer.PdfViewer == null) return;
            viewer.PdfViewer.RotationAngle = rotationAngle;
        }
        
        public int RotationAngle
        {
            get { return (int)GetValue(RotationAngleDependencyProperty); }
            set { SetValue(RotationAngleDependencyProperty, value); }
        }

        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(int), typeof(PdfStatementViewer), new PropertyMetadata(0, OnZoomFactorChanged));

        /// <summary>
        /// ZoomFactor is a step count, not a percentage: the viewer zoom is multiplied once for
        /// each value from the old to the new count inclusive. Going from 0 to 2 runs the loop for
        /// 0, 1 and 2, scaling by 1.2 three times (about 1.728). Going from 2 to 0 scales by 0.8
        /// three times (0.512). Equal values change nothing.
        /// </summary>
        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as PdfStatementViewer;
            if(viewer == null) return; 

            int newZoomFactor, previousZoomFactor;

            if (e.NewValue is int) newZoomFactor = (int)e.NewValue;
            else return;

            if (e.OldValue is int) previousZoomFactor = (int)e.OldValue;
            else return;

            if (previousZoomFactor > newZoomFactor)
            {
                for (int i = previousZoomFactor; i >= newZoomFactor; i--)
                {
                    viewer.PdfViewer.ZoomFactor *= DECREASE_ZOOM_FACTOR_MULTIPLIER;
                } 
                return;
            }
            if (previousZoomFactor < newZoomFactor)
            {

                for (var i = previousZoomFactor; i <= newZoomFactor; i++)
                {
                    viewer.PdfViewer.ZoomFactor *= INCREASE_ZOOM_FACTOR_MULTIPLIER;
                }
            }
        }

        public int ZoomFactor
        {
            get { return (int)GetValue(ZoomFactorProperty);}
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// Forwarded to the viewer's Cursor by OnCursorChanged.
        /// </summary>
        public static readonly DependencyProperty ViewerCursorProperty =
            DependencyProperty.Register("ViewerCursor", typeof(System.Windows.Forms.Cursor), typeof(PdfStatementViewer),
                new PropertyMetadata(null, OnCursorChanged));

        public System.Windows.Forms.Cursor ViewerCursor
        {
            get { return (System.Windows.Forms.Cursor)GetValue(ViewerCursorProperty); }
            set { SetValue(ViewerCursorProperty, value); }
        }

        /// <summary>
        /// Exposes the behavior whose Begin and End calls bracket a left-button press; mouse moves
        /// ask it for a position first.
        /// </summary>
        public CursorPositionBehavior CursorPositionBehavior => cursorPositionBehavior;

        /// <summary>
        /// Converts a page coordinate to a client-area point. The crop box extension applies the
        /// page's own rotation to produce a PDF point, and the viewer then maps that point to the
        /// screen.
        /// </summary>
        public PointF GetTickmarkScreenPosition(int pageNumber, float x, float y)
        {
            var pageInfo = PdfViewer.GetPageInfo(pageNumber);
            var pdfDocPosition = pageInfo.CropBox.GetScreenPointWithRotation(x, y, pageInfo.RotationAngle);
            var pdfTickMarkPosition = new PdfDocumentPosition(pageNumber, pdfDocPosition);
            return PdfViewer.GetClientPoint(pdfTickMarkPosition);
        }

        /// <summary>
        /// Builds a rectangle from the page crop box in two passes. The viewer rotation picks which
        /// crop box edges serve as left, top, right and bottom. The sum of page and viewer
        /// rotation, taken modulo 360, then picks which of those edges form the origin.
        /// </summary>
        public RectangleF GetPageBounds(int pageNumber)
        {
            var pageInfo = PdfViewer.GetPageInfo(pageNumber);
            var tTop = (float)pageInfo.CropBox.Top;
            var tBottom = (float)pageInfo.CropBox.Bottom;
            var tLeft = (float)pageInfo.CropBox.Left;
            var tRight = (float)pageInfo.CropBox.Right;
            float left, bottom, top, right;
            var width = (float)pageInfo.CropBox.Width;
            var height = (float)pageInfo.CropBox.Height;
            switch (PdfViewer.RotationAngle)
            {
                case 90:
                    left = tLeft;
                    top = tBottom;
                    right = tTop;
                    bottom = tRight;
                    break;

                case 180:
                    left = tBottom;
                    top = tRight;
                    right = tLeft;
                    bottom = tTop;
                    break;

                case 270:
                    left = tRight;
                    top = tTop;
                    right = tBottom;
                    bottom = tLeft;
                    break;

                default:
                    left = tTop;
                    top = tLeft;
                    right = tRight;
                    bottom = tBottom;
                    break;
            }

            // Any nonzero page rotation swaps width and height, so a 612 by 792 page rotated 90
            // yields width 792 and height 612.
            if (pageInfo.RotationAngle != 0)
            {
                width = (float)pageInfo.CropBox.Height;
                height = (float)pageInfo.CropBox.Width;
            }

            // Example: a page rotated 270 in a viewer rotated 180 gives 450 % 360 = 90, selecting
            // the (right, top) origin.
            var rotation = (pageInfo.RotationAngle + PdfViewer.RotationAngle) % 360;
            switch (rotation)
            {
                case 90:
                    return new RectangleF(right, top, width, height);

                case 180:
                    return new RectangleF(bottom, top, width, height);

                case 270:
                    return new RectangleF(top, right, width, height);

                case 360:
                    return new RectangleF(top, left, width, height);

                default:
                    return new RectangleF(top, left, width, height);
            }

        }

        /// <summary>
        /// A null cursor is ignored, and the cursor is applied only once the viewer exists.
        /// </summary>
        private static void OnCursorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as PdfStatementViewer;
            if (viewer == null) return;

            var cursor = e.NewValue as System.Windows.Forms.Cursor;
            if (cursor == null) return;

            if (viewer.PdfViewer == null) return;
            viewer.PdfViewer.Cursor = cursor;
        }

        #region EventHandlers
        /// <summary>
        /// Page under the last left press, used to compute LastClickedPageBounds and to start the
        /// cursor behavior on that page.
        /// </summary>
        private int lastClickedPageNumber;
        private Point lastClickedPoint;

        /// <summary>
        /// Set by UpdateCentralPoint just before it may assign CenterDocumentPosition, and cleared
        /// by OnCenterPositionChanged. A center computed from the view therefore scrolls without
        /// recomputing the view a second time.
        /// </summary>
        private bool centerPointSetFromView = false;
        /// <summary>
        /// Set when drawable items change and cleared at the end of every paint, so each such
        /// change makes one paint run without PaintCommand.
        /// </summary>
        private bool skipPaintCommand;

        private readonly CursorPositionBehavior cursorPositionBehavior;

        private void ViewerMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Reports the Ctrl state through KeyPressCommand before handling the button, so the
        /// receiver knows the modifier by the time the press command runs.
        /// </summary>
        private void ViewerMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var pdfDocPos = PdfViewer.GetDocumentPosition(e.Location);

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                KeyPressCommand.Execute(KeyEvents.Ctrl);
            }
            else
            {
                KeyPressCommand.Execute(KeyEvents.None);
            }
            switch (e.Button)
            {
                // Only the left button records state: the page, its bounds and the point are
                // stored and the cursor behavior begins on that page before LeftMousePressCommand
                // runs; other buttons only report the modifier state.
                case MouseButtons.Left:
                    lastClickedPageNumber = pdfDocPos.PageNumber;
                    LastClickedPageBounds = GetPageBounds(lastClickedPageNumber);
                    lastClickedPoint = e.Location;
                    this.CursorPositionBehavior.Begin(lastClickedPageNumber);
                    if (this.LeftMousePressCommand != null && this.LeftMousePressCommand.CanExecute(null))
                    {
                        this.LeftMousePressCommand.Execute(null);
                    }

                    break;
            }
        }

        private void ViewerMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!documentLoaded) return;

            // A non-null position from the cursor behavior takes precedence over the viewer's own
            // hit test. Either way the result is converted with the page rotation into
            // StatementPointUnderCursor.
            var pdfPos = this.CursorPositionBehavior.GetStatementPointPosition(e.Location);
            PdfDocumentPosition pdfDocPos;
            if (pdfPos == null)
            {
                pdfDocPos = PdfViewer.GetDocumentPosition(e.Location);
            }
            else
            {
                pdfDocPos = new PdfDocumentPosition(pdfPos.PageNumber, new PdfPoint(pdfPos.X, pdfPos.Y));
            }
            var pageInfo = PdfViewer.GetPageInfo(pdfDocPos.PageNumber);
            StatementPointUnderCursor = pageInfo.GetStatementPointPositionWithRotation(pdfDocPos);
        }

        private void ViewerMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    {
                        if (this.LeftMouseReleaseCommand != null && this.LeftMouseReleaseCommand.CanExecute(null))
                        {
                            // End is called only inside the guard, right before the release
                            // command executes.
                            this.CursorPositionBehavior.End();
                            this.LeftMouseReleaseCommand.Execute(null);
                        }
                    }
                    break;

                case MouseButtons.Right:
                    {
                        // A right release runs its command only; the right press records no state.
                        if (this.RightMouseReleaseCommand != null && this.RightMouseReleaseCommand.CanExecute(null))
                        {
                            this.RightMouseReleaseCommand.Execute(null);
                        }
                    }
                    break;
            }
        }

        private void ScrollViewer(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // With Ctrl held, the wheel zooms additively: a 120-unit notch gives 1 + 120 / 2000 =
            // 1.06, added or subtracted by the sign of Delta. Otherwise half the delta, negated,
            // scrolls the view, so a forward notch of 120 scrolls by -60; Shift makes it
            // horizontal. Any exception is caught and discarded.
            try
            {
                if (System.Windows.Forms.Control.ModifierKeys.HasFlag(Keys.Control))
                {
                    float value = e.Delta;
                    float scrollFactor = 1 + Math.Abs(value) / 2000;

                    if (value > 0f)
                    {
                        PdfViewer.ZoomFactor += scrollFactor;
                    }

                    if (value < 0f)
                    {
                        PdfViewer.ZoomFactor -= scrollFactor;
                    }
                }
                else
                {
                    var delta = -(e.Delta / 2);

                   if (System.Windows.Forms.Control.ModifierKeys.HasFlag(Keys.Shift))
                   {
                       PdfViewer.ScrollHorizontal(delta);
                   }
                   else
                   {
                       PdfViewer.ScrollVertical(delta);
                   }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Only a non-null stream that differs from the previous instance is loaded. The first load
        /// creates the viewer, wires it, connects the cursor behavior through a wrapper and copies
        /// the current RotationAngle; later loads reuse that viewer.
        /// </summary>
        private static void OnDocumentByteStreamChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as PdfStatementViewer;
            if (viewer == null) return;
            
            var stream = e.NewValue as Stream;
            if (stream == null) return;
            
            var prevStream = e.OldValue as Stream;
            if (prevStream != null && prevStream == stream) return;

            if (viewer.PdfViewer == null)
            {
                var pdfViewer = CreatePdfViewer();
                viewer.SetPdfViewer(pdfViewer);
                viewer.CursorPositionBehavior.PdfViewer = new PdfViewerWrapper(pdfViewer);
                pdfViewer.RotationAngle = viewer.RotationAngle;
            }

            // documentLoaded is set only after LoadDocument returns, and visibility is computed
            // last so VisiblePages and CenterDocumentPosition describe the new document.
            viewer.PdfViewer.LoadDocument(stream);
            viewer.documentLoaded = true;
            
            viewer.UpdateVisibilityProperties();
        }

        /// <summary>
        /// Recomputes the bound view state from the client rectangle; does nothing before a
        /// document is loaded.
        /// </summary>
        private void UpdateVisibilityProperties()
        {
            if (!documentLoaded) return;
            var clientArea = PdfViewer.ClientRectangle;
            UpdateVisiblePages(clientArea);
            UpdateCentralPoint(clientArea);
        }

        /// <summary>
        /// Lists pages from the one under the top-left corner through the one under the
        /// bottom-right corner, inclusive; top-left on page 3 and bottom-right on page 5 give 3, 4,
        /// 5.
        /// </summary>
        private void UpdateVisiblePages(Rectangle clientArea)
        {
            var locationAtClientTopLeftCorner = PdfViewer.GetDocumentPosition(new PointF(clientArea.X, clientArea.Y));
            var locationAtClientBottomRightCorner = PdfViewer.GetDocumentPosition(new PointF(clientArea.X + clientArea.Width, clientArea.Y + clientArea.Height));
            var pages = new List<int>();
            for (var i = locationAtClientTopLeftCorner.PageNumber; i <= locationAtClientBottomRightCorner.PageNumber; i++)
            {
                pages.Add(i);
            }
            VisiblePages = pages;
        }

        private void UpdateCentralPoint(Rectangle clientArea)
        {
            // Hit-tests the client area's midpoint, computed from its width and height only.
            var centerPosition = PdfViewer.GetDocumentPosition(new PointF(clientArea.Width / 2, clientArea.Height / 2));
            centerPointSetFromView = true;
            var cropBox = PdfViewer.GetPageInfo(centerPosition.PageNumber).CropBox;
            // Tolerance in page units for every compared field. If the stored center is on the
            // same page and within 10 on X, Y, width and height, nothing is assigned, so small
            // scroll changes do not rescroll. A stored X of 300 against a crop width of 612
            // (center 306) differs by 6 and counts as equal.
            var accuracy = 10;
            if (Math.Abs(CenterDocumentPosition.X - (cropBox.Width / 2)) < accuracy 
                && Math.Abs(CenterDocumentPosition.Y - (cropBox.Top - centerPosition.Point.Y)) < accuracy
                && CenterDocumentPosition.Page == centerPosition.PageNumber
                && Math.Abs(CenterDocumentPosition.Width - cropBox.Width) < accuracy
                && Math.Abs(CenterDocumentPosition.Height - cropBox.Height) < accuracy)
            {
                return;
            }

            // X is always half the crop width, so the center follows vertical position only; Y
            // counts down from the crop box top.
            var newCenterPosition = new StatementPoint
            {
                X = cropBox.Width / 2,
                Y = cropBox.Top - centerPosition.Point.Y,
                Page = centerPosition.PageNumber, Width = cropBox.Width, Height = cropBox.Height
            };
            CenterDocumentPosition = newCenterPosition;
        }

        /// <summary>
        /// Runs PaintCommand unless a drawable-items change requested this paint, then clears the
        /// flag. Shapes are drawn after a new drawer session starts, with the event's Graphics
        /// wrapped for this paint.
        /// </summary>
        private void ViewerPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (!documentLoaded) return;
            
            if (!this.skipPaintCommand && this.PaintCommand != null && this.PaintCommand.CanExecute(null))
            {
                this.PaintCommand.Execute(null);
            }
            this.skipPaintCommand = false;

            if (DrawableItems == null) return;
            pdfDrawer.StartSession();
            pdfDrawer.Graphics = new UiGraphic(e.Graphics);
            foreach (var drawableItem in DrawableItems)
            {
                drawableItem.Draw(pdfDrawer);
            }
        }

        /// <summary>
        /// Resizing changes what is on screen, so visible pages and the center point are
        /// recomputed.
        /// </summary>
        private void ResizeViewer(object sender, EventArgs e)
        {
            UpdateVisibilityProperties();
        }

        /// <summary>
        /// Only page changes are pushed back. Setting CurrentPage fires OnCurrentPageChanged, which
        /// reapplies the same page and recomputes visibility; scrolling within one page leaves
        /// VisiblePages and the center unchanged.
        /// </summary>
        private void ViewerScrollPositionChanged(object sender, PdfScrollPositionChangedEventArgs e)
        {
            if (CurrentPage != PdfViewer.CurrentPageNumber)
            {
                CurrentPage = PdfViewer.CurrentPageNumber;
            }
        }

        /// <summary>
        /// Redraws every scrollbar highlight when the panel's size changes, clearing the old ones
        /// first.
        /// </summary>
        private void OnScrollbarChanged(object sender, SizeChangedEventArgs e)
        {
            if (ScrollbarDrawableItems == null) return;
            ScrollBar.Children.Clear();
            foreach (var drawableItem in ScrollbarDrawableItems)
            {
                drawableItem.Draw(scrollbarDrawer);
            }
        }

        /// <summary>
        /// Reports Ctrl while that modifier is held and None otherwise; ViewerKeyUp reports None
        /// for every release.
        /// </summary>
        private void ViewerKeyDown(object sender, KeyEventArgs e)
        {
            KeyEvents keyBoardEvent = KeyEvents.None;
            if (e.Control)
            {
                keyBoardEvent = KeyEvents.Ctrl;
            }

            KeyPressCommand.Execute(keyBoardEvent);
        }

        private void ViewerKeyUp(object sender, KeyEventArgs e)
        {
            KeyPressCommand.Execute(KeyEvents.None);
        }
        #endregion

        #region PDF viewer builder
        /// <summary>
        /// Builds the viewer filled into its host, fit to width, with the navigation pane hidden
        /// and a custom cursor mode.
        /// </summary>
        private static DevExpress.XtraPdfViewer.PdfViewer CreatePdfViewer()
        {
            var pdfViewer = new DevExpress.XtraPdfViewer.PdfViewer
            {
                AutoScroll = true, 
                NavigationPaneInitialVisibility = PdfNavigationPaneVisibility.Hidden, 
                ZoomMode = PdfZoomMode.FitToWidth,
                CursorMode = PdfCursorMode.Custom,
                Dock = System.Windows.Forms.DockStyle.Fill
            };

            pdfViewer.LookAndFeel.UseDefaultLookAndFeel = true;
            // Changes the PreviewBackground element of the printing skin for the default look and
            // feel to gray, then forces a look-and-feel change so the color takes effect.
            var previewBackground = SkinManager.GetSkinElement(SkinProductId.PrintingSystem, UserLookAndFeel.Default,
                "PreviewBackground");
            previewBackground.Color.BackColor = System.Drawing.Color.FromArgb(131, 131, 131);

            LookAndFeelHelper.ForceDefaultLookAndFeelChanged();

            // Replaces the viewer's command factory service with a custom one that wraps the
            // original service; when none is registered, nothing is replaced.
            var service = pdfViewer.GetService<IPdfViewerCommandFactoryService>();
            if (service != null)
            {
                pdfViewer.RemoveService(typeof(IPdfViewerCommandFactoryService));
                pdfViewer.AddService(typeof(IPdfViewerCommandFactoryService), new CustomPdfViewerCommandFactoryService(pdfViewer, service));
            }

            return pdfViewer;
        }

        /// <summary>
        /// Execute on PDF Viewer creation or new PDF Viewer loading
        /// </summary>
        private void SetPdfViewer(DevExpress.XtraPdfViewer.PdfViewer pdfViewer)
        {
            // Handlers are attached before the field is assigned. The converter and drawer are
            // then built around the assigned viewer, and it is finally hosted as the child of
            // PdfViewerHost.
            pdfViewer.MouseClick += ViewerMouseClick;
            pdfViewer.MouseDown += ViewerMouseDown;
            pdfViewer.MouseMove += ViewerMouseMove;
            pdfViewer.MouseUp += ViewerMouseUp;
            pdfViewer.MouseWheel += ScrollViewer;
            pdfViewer.KeyDown += ViewerKeyDown;
            pdfViewer.KeyUp += ViewerKeyUp;
            pdfViewer.Paint += ViewerPaint;
            pdfViewer.Resize += ResizeViewer;
            pdfViewer.ScrollPositionChanged += ViewerScrollPositionChanged;
            PdfViewer = pdfViewer;
            ICoordinateConverter converter = new UiCoordinateConverter(this.PdfViewer);
            pdfDrawer = new PdfDrawer(converter);
            PdfViewerHost.Child = this.PdfViewer;
        }
        #endregion
    }
}
