using QualeZo.Utils;
using ObreLix.Resources.Extensions;
using DevExpress.Pdf;
using System;
using System.Drawing;
using System.Linq;

namespace ObreLix.Drawing
{
    /// <summary>
    /// Used when writing the PDF file. Points stay in page units with no screen transform, and Page
    /// must be set before the page-dependent methods are called.
    /// </summary>
    public class PdfFileCoordinateConverter : ICoordinateConverter
    {
        private const int MIN_ANGLE = 0;
        private const int MAX_ANGLE = 360;
        private const float TICKMARK_WIDTH_SCALE_FACTOR = 0.7f;
        private const float TICKMARK_HEIGHT_SCALE_FACTOR = 0.5f;

        public PdfPage Page { get; set; }

        public Rectangle ConvertRectangleCoordinatesWithRotation(double x1, double y1, double x2, double y2, int pageNumber, double borderSize)
        {
            //Calculate Real Physical Coordinates of a PDF File
            PdfPoint start = new PdfPoint(x1, y1);
            PdfPoint end = new PdfPoint(x2, y2);
            return Rectangle.FromLTRB(
                    (int)(System.Math.Min(start.X, end.X) - borderSize / 2),
                    (int)(System.Math.Min(start.Y, end.Y) - borderSize / 2),
                    (int)(System.Math.Max(start.X, end.X) + borderSize / 2),
                    (int)(System.Math.Max(start.Y, end.Y) + borderSize / 2)
                 );
        }

        public RectangleF StringSizeToRectangleF(SizeF stringSize, float x, float y)
        {
            PdfPoint stringLocation = new PdfPoint(x, y);
            SizeF actualStringSize = new SizeF(stringSize.Width * TICKMARK_WIDTH_SCALE_FACTOR, stringSize.Height * TICKMARK_HEIGHT_SCALE_FACTOR);

            return new RectangleF(
                (float)stringLocation.X + 2, (float)stringLocation.Y - actualStringSize.Height / 2,
                actualStringSize.Width, actualStringSize.Height);
        }

        public (int,int) GetPageWidthHeight(int pageNumber)
        {
            if (Page == null)
                throw new InvalidOperationException("Page property is not set");

            // For pages rotated 90 or 270, the crop box width and height are swapped, so the
            // result gives the displayed page size.
            var (cropBoxRightBottomX, cropBoxRightBottomY) = GetPageCropBoxRightBottomCoordinates(Page);
            //Special case for autocap/autolap:
            //Since page width & page height defines the size of text layer.
            //Autocap/autolap measures the distance of pasted tickmarks from the right corner of the page.
            //On the other hand, we measure whether a coordinate is in the page with page width&height in PdfDrawers when RTree Drawings.
            //Therefore we need to feed actual page Size
            var pdfPoint = new PdfPoint(cropBoxRightBottomX, cropBoxRightBottomY);
            var position = new PdfDocumentPosition(pageNumber, pdfPoint);

            return (Convert.ToInt32(position.Point.X), Convert.ToInt32(position.Point.Y));
        }

        public Rectangle ConvertTickmarkCoordinatesWithRotation(double x1, double y1, double x2, double y2, int pageNumber, int angle)
        {
            if (Page == null)
                throw new InvalidOperationException("Page property is not set");

            // The text angle is relative to the page rotation. A negative result is wrapped
            // by 360.
            int textAngle = Page.Rotate - angle;

            if (textAngle < 0)
                textAngle = MAX_ANGLE + textAngle;

            (x1, y1, x2, y2) = CoordinateConverterExtension.ReorganizeTickmarkPoints(x1, y1, x2, y2, textAngle);

            var tickmarkLocation = new Rectangle((int)x1, (int)y1, (int)(x2 - x1), (int)(y2 - y1));
            return tickmarkLocation;
        }

        private static (double, double) GetPageCropBoxRightBottomCoordinates(PdfPage page)
        {
            if (PageInAlbumOrientation(page))
                return (page.CropBox.Height, page.CropBox.Width);

            return (page.CropBox.Width, page.CropBox.Height);
        }

        private static bool PageInAlbumOrientation(PdfPage page)
        {
            // Only exact rotations of 90 or 270 count as landscape.
            return page.Rotate == 90 || page.Rotate == 270;
        }
    }
}
