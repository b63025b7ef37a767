/*
 * Declares conversions from page coordinates to System.Drawing rectangles that take a page's
 * rotation into account, plus a page width and height lookup by page number.
 */
using DevExpress.Pdf;
using System.Drawing;

namespace ObreLix.Drawing
{
    public interface ICoordinateConverter
    {
        PdfPage Page { get; set; }
        Rectangle ConvertRectangleCoordinatesWithRotation(double x1, double y1, double x2, double y2, int pageNumber, double borderSize);
        RectangleF StringSizeToRectangleF(SizeF stringSize, float x, float y);
        (int, int) GetPageWidthHeight(int pageNumber);
        Rectangle ConvertTickmarkCoordinatesWithRotation(double x1, double y1, double x2, double y2, int pageNumber, int angle);
    }
}
