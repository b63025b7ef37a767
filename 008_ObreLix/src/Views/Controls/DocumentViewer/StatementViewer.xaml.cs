/*
 * Pairs a PDF statement viewer control with an adapter implementing IPdfViewerWrapper whose
 * members expose no DevExpress types. PdfViewerWrapper forwards each call to the wrapped PdfViewer
 * and copies the results into PdfPageInfoWrapper and PdfDocumentPositionWrapper, which carry only
 * numbers. As a result, callers work with page numbers, doubles and System.Drawing points.
 * GetClientPoint and GetDocumentPosition convert in opposite directions between document
 * coordinates on a page and client points of the viewer.
 */
using System.Windows;
using System.Windows.Controls;
using IxdeLia.Wpf.CustomControls;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;

namespace ObreLix.Views.Controls.DocumentViewer
{
    /// <summary>
    /// Interaction logic for StatementViewer.xaml
    /// </summary>
    public partial class StatementViewer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered with a default of false, so the dropdown flag stays off unless it is set in
        /// XAML or code.
        /// </summary>
        public static readonly DependencyProperty ShowApplyTickmarksDropdownProperty =
            DependencyProperty.Register(nameof(ShowApplyTickmarksDropdown), typeof(bool), typeof(StatementViewer), new PropertyMetadata(default(bool)));

        public DocumentViewerBar DocumentViewerBar => PdfViewerBar;

        public bool ShowApplyTickmarksDropdown
        {
            get { return (bool)GetValue(ShowApplyTickmarksDropdownProperty); }
            set { SetValue(ShowApplyTickmarksDropdownProperty, value); }
        }
        public StatementViewer()
        {
            InitializeComponent();
        }
    }

    public class PdfViewerWrapper : IPdfViewerWrapper
    {
        private readonly PdfViewer pdfViewer;

        /// <summary>
        /// This is the rotation of the whole viewer, as distinct from the per-page rotation that
        /// GetPageInfo returns.
        /// </summary>
        public int RotationAngle => pdfViewer.RotationAngle;

        public PdfViewerWrapper(PdfViewer _pdfViewer)
        {
            pdfViewer = _pdfViewer;
        }

        public virtual PdfPageInfoWrapper GetPageInfo(int pageNumber)
        {
            var pageInfo = pdfViewer.GetPageInfo(pageNumber);
            // Only the crop box is copied, and its edges go into the constructor in left, bottom,
            // right, top order. For example, a box spanning 0 to 600 across and 0 to 800 up yields
            // Left 0, Bottom 0, Right 600, Top 800.
            var box = pageInfo.CropBox;
            return new PdfPageInfoWrapper(box.Left, box.Bottom, box.Right, box.Top, pageInfo.RotationAngle);
        }

        public virtual System.Drawing.PointF GetClientPoint(PdfDocumentPositionWrapper position)
        {
            return pdfViewer.GetClientPoint(new PdfDocumentPosition(position.PageNumber, new PdfPoint(position.X, position.Y)));
        }

        public virtual PdfDocumentPositionWrapper GetDocumentPosition(System.Drawing.PointF point)
        {
            var position = pdfViewer.GetDocumentPosition(point);
            return new PdfDocumentPositionWrapper(position.PageNumber, position.Point.X, position.Point.Y);
        }

        public virtual PdfDocumentPositionWrapper GetDocumentPosition(System.Drawing.PointF point, bool inPageBounds)
        {
            // When the viewer returns null, the wrapper returns null instead of building a
            // position object, so callers of this overload must check for it.
            var position = pdfViewer.GetDocumentPosition(point, inPageBounds);
            return position == null
                ? null
                : new PdfDocumentPositionWrapper(position.PageNumber, position.Point.X, position.Point.Y);
        }
    }

    public class PdfDocumentPositionWrapper
    {
        public int PageNumber { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public PdfDocumentPositionWrapper(int pageNumber, double x, double y)
        {
            this.PageNumber = pageNumber;
            this.X = x;
            this.Y = y;
        }
    }

    public class PdfPageInfoWrapper
    {
        private readonly int rotation;
        private readonly double left;
        private readonly double bottom;
        private readonly double right;
        private readonly double top;

        public double Left => left;
        public double Bottom => bottom;
        public double Right => right;
        public double Top => top;
        public int Rotation => rotation;

        public PdfPageInfoWrapper(double left, double bottom, double right, double top, int rotation)
        {
            this.left = left;
            this.bottom = bottom;
            this.right = right;
            this.top = top;
            this.rotation = rotation;
        }
    }
}
