// Stand-in for DevExpress.XtraPdfViewer.PdfViewer (WinForms, not served): a scrollable control that loads a
// PDF through the DevExpress.Document stand-in, stacks its pages vertically, draws them (pdfium bitmaps via
// PdfDocumentProcessor.CreateBitmap) and maps between client points and page coordinates, with zoom and
// viewer rotation. Also the enums and event args the viewer's callers set or handle.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Pdf;
using DevExpress.Skins;

namespace DevExpress.XtraPdfViewer
{
    /// <summary>
    /// The viewer of this stand-in has no navigation pane; Hidden is what its callers set.
    /// </summary>
    public enum PdfNavigationPaneVisibility
    {
        /// <summary>
        /// The DevExpress enum has further values such as Default and Visible. This stub offers
        /// only Hidden.
        /// </summary>
        Hidden
    }

    /// <summary>
    /// Only two zoom modes exist in this stub. The DevExpress enum has more, such as ActualSize,
    /// PageLevel and FitToVisible, which callers cannot set here.
    /// </summary>
    public enum PdfZoomMode
    {
        Custom,
        FitToWidth
    }

    /// <summary>
    /// Custom: the viewer sets no cursor and handles no mouse tool of its own; its host does.
    /// </summary>
    public enum PdfCursorMode
    {
        /// <summary>
        /// Only Custom exists here. The DevExpress enum also has tool modes such as SelectTool and
        /// HandTool, under which the viewer handles the mouse itself.
        /// </summary>
        Custom
    }

    public class PdfScrollPositionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Scrolls only when told to (ScrollVertical/ScrollHorizontal, its scroll bars, CurrentPageNumber): the wheel
    /// is left to the MouseWheel handlers of its host, as in the viewer this stands in for.
    /// </summary>
    public class PdfViewer : Control
    {
        private const int PageGap = 10;
        private const float PixelsPerPoint = 96f / 72f;
        private const float MinZoom = 10, MaxZoom = 500;

        private readonly ServiceContainer services = new ServiceContainer();
        private readonly Dictionary<int, Bitmap> bitmaps = new Dictionary<int, Bitmap>();
        private PdfDocumentProcessor processor;
        private RectangleF[] pageRects = new RectangleF[0];
        private float zoomFactor = 100;
        private int rotationAngle;
        private PdfZoomMode zoomMode = PdfZoomMode.Custom;
        private readonly VScrollBar verticalBar = new VScrollBar { Dock = DockStyle.Right, Visible = false };
        private readonly HScrollBar horizontalBar = new HScrollBar { Dock = DockStyle.Bottom, Visible = false };
        private Point scrollOffset;
        private Size contentSize;

        public PdfViewer()
        {
            DoubleBuffered = true;
            Controls.Add(verticalBar);
            Controls.Add(horizontalBar);
            verticalBar.Scroll += (s, e) => ScrollTo(scrollOffset.X, e.NewValue);
            horizontalBar.Scroll += (s, e) => ScrollTo(e.NewValue, scrollOffset.Y);
            services.AddService(typeof(IPdfViewerCommandFactoryService), new PdfViewerCommandFactoryService());
            UserLookAndFeel.Default.StyleChanged += OnDefaultStyleChanged;
        }

        public event EventHandler<PdfScrollPositionChangedEventArgs> ScrollPositionChanged;

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        /// <summary>
        /// Shows scroll bars while the pages do not fit the client area.
        /// </summary>
        public bool AutoScroll { get; set; }

        public PdfNavigationPaneVisibility NavigationPaneInitialVisibility { get; set; }

        public PdfCursorMode CursorMode { get; set; }

        public int PageCount => pageRects.Length;

        public PdfZoomMode ZoomMode
        {
            get => zoomMode;
            set
            {
                zoomMode = value;
                UpdateLayout();
            }
        }

        /// <summary>
        /// Zoom in percent (100 = one PDF point is 96/72 pixels). Setting it switches to custom zoom.
        /// </summary>
        public float ZoomFactor
        {
            get => zoomFactor;
            set
            {
                zoomMode = PdfZoomMode.Custom;
                SetZoom(value);
            }
        }

        /// <summary>
        /// Clockwise rotation of every page on screen, on top of the page's own rotation: 0, 90, 180 or 270.
        /// </summary>
        public int RotationAngle
        {
            get => rotationAngle;
            set
            {
                rotationAngle = ((value / 90 * 90 % 360) + 360) % 360;
                UpdateLayout();
            }
        }

        /// <summary>
        /// The 1-based page under the top of the client area; setting it scrolls that page's top into view.
        /// </summary>
        public int CurrentPageNumber
        {
            get => PageCount == 0 ? 0 : PageAt(scrollOffset.Y + 1);
            set
            {
                if (PageCount == 0)
                {
                    return;
                }

                int page = Math.Clamp(value, 1, PageCount);
                ScrollTo(scrollOffset.X, (int)pageRects[page - 1].Top - PageGap);
            }
        }

        private float Scale => zoomFactor / 100f * PixelsPerPoint;

        public T GetService<T>() where T : class
        {
            return services.GetService(typeof(T)) as T;
        }

        public void AddService(Type serviceType, object serviceInstance)
        {
            services.AddService(serviceType, serviceInstance);
        }

        public void RemoveService(Type serviceType)
        {
            services.RemoveService(serviceType);
        }

        public void LoadDocument(Stream stream)
        {
            var loaded = new PdfDocumentProcessor();
            loaded.LoadDocument(stream);
            processor?.Dispose();
            processor = loaded;
            pageRects = new RectangleF[processor.Document.Pages.Count];
            UpdateLayout();
            ScrollTo(0, 0);
        }

        public PdfPageInfo GetPageInfo(int pageNumber)
        {
            var page = processor.Document.Pages[pageNumber - 1];
            return new PdfPageInfo(page.CropBox, page.Rotate);
        }

        /// <summary>
        /// Vertical scroll by an amount in unzoomed units (pixels at 100%).
        /// </summary>
        public void ScrollVertical(int amount)
        {
            ScrollTo(scrollOffset.X, scrollOffset.Y + (int)(amount * zoomFactor / 100f));
        }

        public void ScrollHorizontal(int amount)
        {
            ScrollTo(scrollOffset.X + (int)(amount * zoomFactor / 100f), scrollOffset.Y);
        }

        public PointF GetClientPoint(PdfDocumentPosition position)
        {
            var info = GetPageInfo(position.PageNumber);
            var box = info.CropBox;
            var (dx, dy) = ToDisplay(position.Point.X - box.Left, position.Point.Y - box.Bottom, box.Width, box.Height, TotalRotation(info));
            var rect = pageRects[position.PageNumber - 1];
            return new PointF(rect.Left + (float)dx * Scale - scrollOffset.X, rect.Top + (float)dy * Scale - scrollOffset.Y);
        }

        /// <summary>
        /// The page position under a client point; points between or beside pages go to the nearest page.
        /// </summary>
        public PdfDocumentPosition GetDocumentPosition(PointF point)
        {
            return GetDocumentPosition(point, false);
        }

        /// <summary>
        /// With inPageBounds, null when the point lies on no page (or no document is loaded).
        /// </summary>
        public PdfDocumentPosition GetDocumentPosition(PointF point, bool inPageBounds)
        {
            if (PageCount == 0)
            {
                return null;
            }

            float x = point.X + scrollOffset.X, y = point.Y + scrollOffset.Y;
            int page = PageAt(y);
            var rect = pageRects[page - 1];
            if (inPageBounds && !rect.Contains(x, y))
            {
                return null;
            }

            var info = GetPageInfo(page);
            var box = info.CropBox;
            int rotation = TotalRotation(info);
            double dx = (x - rect.Left) / Scale, dy = (y - rect.Top) / Scale;
            double u, v;
            switch (rotation)
            {
                case 90:
                    (u, v) = (dy, dx);
                    break;
                case 180:
                    (u, v) = (box.Width - dx, dy);
                    break;
                case 270:
                    (u, v) = (box.Width - dy, box.Height - dx);
                    break;
                default:
                    (u, v) = (dx, box.Height - dy);
                    break;
            }

            return new PdfDocumentPosition(page, new PdfPoint(box.Left + u, box.Bottom + v));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            for (int i = 0; i < PageCount; i++)
            {
                var rect = pageRects[i];
                rect.Offset(-scrollOffset.X, -scrollOffset.Y);
                if (!rect.IntersectsWith(e.ClipRectangle))
                {
                    continue;
                }

                e.Graphics.DrawImage(GetBitmap(i + 1), rect);
            }

            base.OnPaint(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (zoomMode == PdfZoomMode.FitToWidth)
            {
                UpdateLayout();
            }
            else
            {
                ScrollTo(scrollOffset.X, scrollOffset.Y);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UserLookAndFeel.Default.StyleChanged -= OnDefaultStyleChanged;
                ClearBitmaps();
                processor?.Dispose();
                services.Dispose();
            }

            base.Dispose(disposing);
        }

        private static (double, double) ToDisplay(double u, double v, double width, double height, int rotation)
        {
            switch (rotation)
            {
                case 90:
                    return (v, u);
                case 180:
                    return (width - u, v);
                case 270:
                    return (height - v, width - u);
                default:
                    return (u, height - v);
            }
        }

        private int TotalRotation(PdfPageInfo info)
        {
            return (info.RotationAngle + rotationAngle) % 360;
        }

        /// <summary>
        /// The 1-based page whose band (page plus the gap above it) holds y; y past the end gives the last page.
        /// </summary>
        private int PageAt(float y)
        {
            for (int i = 0; i < PageCount; i++)
            {
                if (y < pageRects[i].Bottom + PageGap / 2f)
                {
                    return i + 1;
                }
            }

            return PageCount;
        }

        private void SetZoom(float value)
        {
            float old = zoomFactor;
            zoomFactor = Math.Clamp(value, MinZoom, MaxZoom);
            if (PageCount == 0)
            {
                return;
            }

            var offset = scrollOffset;
            UpdateLayout();
            ScrollTo((int)(offset.X * zoomFactor / old), (int)(offset.Y * zoomFactor / old));
        }

        private void UpdateLayout()
        {
            if (processor == null)
            {
                return;
            }

            if (zoomMode == PdfZoomMode.FitToWidth && ClientSize.Width > 2 * PageGap)
            {
                double widest = 1;
                for (int i = 0; i < PageCount; i++)
                {
                    widest = Math.Max(widest, DisplaySize(i + 1).Width);
                }

                zoomFactor = Math.Clamp((float)((ClientSize.Width - 2 * PageGap) / (widest * PixelsPerPoint) * 100), MinZoom, MaxZoom);
            }

            float top = PageGap, maxWidth = 0;
            for (int i = 0; i < PageCount; i++)
            {
                var size = DisplaySize(i + 1);
                pageRects[i] = new RectangleF(PageGap, top, (float)size.Width * Scale, (float)size.Height * Scale);
                top += pageRects[i].Height + PageGap;
                maxWidth = Math.Max(maxWidth, pageRects[i].Width);
            }

            // Pages narrower than the widest are centred.
            for (int i = 0; i < PageCount; i++)
            {
                pageRects[i].X = PageGap + (maxWidth - pageRects[i].Width) / 2;
            }

            ClearBitmaps();
            contentSize = new Size((int)Math.Ceiling(maxWidth + 2 * PageGap), (int)Math.Ceiling(top));
            ScrollTo(scrollOffset.X, scrollOffset.Y);
        }

        private SizeF DisplaySize(int pageNumber)
        {
            var info = GetPageInfo(pageNumber);
            bool sideways = TotalRotation(info) % 180 != 0;
            return sideways
                ? new SizeF((float)info.CropBox.Height, (float)info.CropBox.Width)
                : new SizeF((float)info.CropBox.Width, (float)info.CropBox.Height);
        }

        private Bitmap GetBitmap(int pageNumber)
        {
            if (!bitmaps.TryGetValue(pageNumber, out var bitmap))
            {
                var rect = pageRects[pageNumber - 1];
                // The processor renders the page with its own rotation; the viewer's rotation is added here.
                bitmap = processor.CreateBitmap(pageNumber, Math.Max(1, (int)Math.Max(rect.Width, rect.Height)));
                switch (rotationAngle)
                {
                    case 90:
                        bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 180:
                        bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 270:
                        bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }

                bitmaps[pageNumber] = bitmap;
            }

            return bitmap;
        }

        private void ClearBitmaps()
        {
            foreach (var bitmap in bitmaps.Values)
            {
                bitmap.Dispose();
            }

            bitmaps.Clear();
        }

        private void ScrollTo(int x, int y)
        {
            scrollOffset = new Point(Math.Clamp(x, 0, Math.Max(0, contentSize.Width - ClientSize.Width)), Math.Clamp(y, 0, Math.Max(0, contentSize.Height - ClientSize.Height)));
            UpdateScrollBar(verticalBar, contentSize.Height, ClientSize.Height, scrollOffset.Y);
            UpdateScrollBar(horizontalBar, contentSize.Width, ClientSize.Width, scrollOffset.X);
            Invalidate();
            ScrollPositionChanged?.Invoke(this, new PdfScrollPositionChangedEventArgs());
        }

        private void UpdateScrollBar(ScrollBar bar, int content, int client, int value)
        {
            bar.Visible = AutoScroll && content > client;
            bar.Maximum = Math.Max(0, content - 1);
            bar.LargeChange = Math.Max(1, client);
            bar.Value = Math.Min(value, bar.Maximum);
        }

        private void OnDefaultStyleChanged(object sender, EventArgs e)
        {
            var background = SkinManager.GetSkinElement(SkinProductId.PrintingSystem, LookAndFeel, "PreviewBackground");
            if (!background.Color.BackColor.IsEmpty)
            {
                BackColor = background.Color.BackColor;
                Invalidate();
            }
        }
    }
}
