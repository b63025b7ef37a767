/*
 * Turns a client-space point into a document position on one page, and pulls points that fall
 * outside the page back just inside its edges. Begin checks its input and caches the page's four
 * on-screen corners, adjusted for the combined page and viewer rotation. GetStatementPointPosition
 * then either converts a point inside those corners directly or clamps it first. End turns lookups
 * off. The cached corners reflect the viewer as it was at the Begin call and are not refreshed
 * afterwards.
 */
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace ObreLix.Views.Controls.DocumentViewer
{
    public class CursorPositionBehavior
    {
        /// <summary>
        /// This is the fraction by which a clamped coordinate is moved inward. It is scaled by the
        /// edge's own coordinate value, not by the page size.
        /// </summary>
        private const float cropBoxMargin = 0.01f;
        public IPdfViewerWrapper PdfViewer { get; set; }

        //IxdeLia pdf viewer attributes
        private int pageNumber;

        private PointF topLeft;
        private PointF bottomLeft;
        private PointF bottomRight;
        private PointF topRight;

        public void Begin(int _pageNumber)
        {
            if (PdfViewer == null)
            {
                throw new NullReferenceException("PdfViewer is null");
            }
            if (_pageNumber < 1)
            {
                throw new ArgumentOutOfRangeException("_pageNumber", "Page number must be greater than 0");
            }

            pageNumber = _pageNumber;
            PopulatePageBounds();  
        }

        public void End()
        {
            pageNumber = -1;
        }

        public PdfDocumentPositionWrapper GetStatementPointPosition(Point point)
        {
            if (pageNumber == -1)
                return null;

            return CalculateNewPosition(point);
        }

        private void PopulatePageBounds()
        {
            PdfPageInfoWrapper page = PdfViewer.GetPageInfo(pageNumber);

            // The page's own rotation and the viewer's rotation are summed and wrapped, so a
            // rotation of 270 plus 180 gives 450 % 360 = 90. A negative sum stays negative under
            // %, so it falls into the default case.
            var totalRotation = (page.Rotation + PdfViewer.RotationAngle) % 360;
            
            // When the page is rotated Y axis becomes x axis and x axis becomes y axis respectively
            switch (totalRotation)
            {
                // At 90 degrees the page corner at (Left, Bottom) appears on screen at the top
                // left. Each case picks the page corner that lands at each screen corner, so the
                // four fields always name on-screen positions.
                case 90:
                    topLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Bottom));
                    bottomLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Bottom));
                    bottomRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Top));
                    topRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Top));
                    break;

                case 180:
                    topLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Bottom));
                    bottomLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Top));
                    bottomRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Top));
                    topRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Bottom));
                    break;

                case 270:
                    topLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Top));
                    bottomLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Top));
                    bottomRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Bottom));
                    topRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Bottom));
                    break;

                // This case covers 0 and every sum not listed above. It uses the page corners
                // unchanged.
                default:
                    topLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Top));
                    bottomLeft = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Left, page.Bottom));
                    bottomRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Bottom));
                    topRight = PdfViewer.GetClientPoint(new PdfDocumentPositionWrapper(pageNumber, page.Right, page.Top));
                    break;
            }
        }

        private PdfDocumentPositionWrapper CalculateNewPosition(Point mouseCoordinates)
        {
            if (pageNumber < 1)
                return null;

            // The inside test uses strict comparisons, so a point exactly on an edge goes through
            // the clamping path instead.
            GetPdfDocumentPositionIfWithinPageBorders(mouseCoordinates, out PdfDocumentPositionWrapper pdfDocumentPosition);

            if (pdfDocumentPosition != null)
                return pdfDocumentPosition;

            float newX = mouseCoordinates.X;
            float newY = mouseCoordinates.Y;

            // Only an axis that is outside the bounds gets a new value. A coordinate that lies
            // exactly on an edge keeps the mouse value.
            KeepWithinPageBorders(mouseCoordinates, ref newX, ref newY);

            return PdfViewer.GetDocumentPosition(new PointF(newX, newY));
        }

        private void KeepWithinPageBorders(Point mouseCoordinates, ref float newX, ref float newY)
        {
            if (mouseCoordinates.X < topLeft.X)
            {
                // For example, with topLeft.X = 100 and a mouse X of 50, newX becomes 100 + 0.01 *
                // 100 = 101.
                newX = topLeft.X + (cropBoxMargin * topLeft.X);
            }
            else if (mouseCoordinates.X > topRight.X)
            {
                // For example, with topRight.X = 500 and a mouse X of 600, newX becomes 500 - 0.01
                // * 500 = 495.
                newX = topRight.X - (cropBoxMargin * topRight.X);
            }

            if (mouseCoordinates.Y < topLeft.Y)
            {
                newY = topLeft.Y + (cropBoxMargin * topLeft.Y);
            }
            else if (mouseCoordinates.Y > bottomRight.Y)
            {
                newY = bottomRight.Y - (cropBoxMargin * bottomRight.Y);
            }
        }

        private void GetPdfDocumentPositionIfWithinPageBorders(System.Drawing.Point mouseCoordinates, out PdfDocumentPositionWrapper pdfDocumentPosition)
        {
            // The horizontal range comes from topLeft and topRight, and the vertical range from
            // topLeft and bottomLeft.
            if (mouseCoordinates.X > topLeft.X && mouseCoordinates.X < topRight.X && mouseCoordinates.Y > topLeft.Y && mouseCoordinates.Y < bottomLeft.Y)
            {
                pdfDocumentPosition = PdfViewer.GetDocumentPosition(mouseCoordinates, false);
            }
            else
            {
                pdfDocumentPosition = null;
            }
        }
    }
}
