namespace ObreLix.Views.Controls.DocumentViewer
{
    /// <summary>
    /// Contract of <see cref="PdfViewerWrapper"/>: the PDF viewer's geometry and position calls in wrapper types.
    /// </summary>
    public interface IPdfViewerWrapper
    {
        int RotationAngle { get; }

        PdfPageInfoWrapper GetPageInfo(int pageNumber);

        System.Drawing.PointF GetClientPoint(PdfDocumentPositionWrapper position);

        PdfDocumentPositionWrapper GetDocumentPosition(System.Drawing.PointF point);

        PdfDocumentPositionWrapper GetDocumentPosition(System.Drawing.PointF point, bool inPageBounds);
    }
}
