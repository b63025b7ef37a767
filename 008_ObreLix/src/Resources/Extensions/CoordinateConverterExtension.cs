/*
 * Converts between PDF page coordinates and screen or statement coordinates for pages rotated by
 * 90, 180 or 270 degrees, and treats any other angle as unrotated. Two helpers reorder the corners
 * of a line or tickmark so that drawing starts from a fixed corner for each rotation.
 */
using ObreLix.Views.Controls;
using DevExpress.Pdf;

namespace ObreLix.Resources.Extensions
{
    public static class CoordinateConverterExtension
    {
        public static PdfPoint GetScreenPointWithRotation(this PdfRectangle cropBox, double x, double y, int rotation)
        {
            double newX, newY;

            switch (rotation)
            {
                case 90:
                    newX = y;
                    // Example: Top 792, Height 792 and x 100 give newY 100.
                    newY = cropBox.Top - (cropBox.Height - x);
                    break;
                case 180:
                    newX = cropBox.Width - x;
                    newY = y;
                    break;
                case 270:
                    newX = cropBox.Width - y;
                    // At 270 both coordinates are mirrored and swapped: Width 612, Height 792, x
                    // 100 and y 50 give (562, 692).
                    newY = cropBox.Height - x;
                    break;
                default:
                    //no rotation
                    newX = x;
                    // Flips Y from the crop box top: Top 792, Bottom 0 and y 100 give 692.
                    newY = cropBox.Top - cropBox.Bottom - y;
                    break;
            }
            return new PdfPoint(newX, newY);
        }

        /// <summary>
        /// Finding the smallest point in the X and Y coordinates will always find the starting point of the line
        /// </summary>
        /// <returns>(double x1, double y1, double x2, double y2)</returns>
        public static (double x1, double y1, double x2, double y2) ReorganizeLinePoints(double x1, double y1, double x2, double y2, int rotation)
        {
            double newx1, newy1, newx2, newy2;

            // The result is axis-aligned: at 90 and 270 both ends share one X, so the line is
            // vertical, and otherwise both share one Y, so the line is horizontal.
            switch (rotation)
            {
                case 90:
                    newx1 = x1;
                    newy1 = y1;
                    newx2 = x1;
                    newy2 = y2;
                    break;
                case 180:
                    newx1 = x1;
                    newy1 = y1;
                    newx2 = x2;
                    newy2 = y1;
                    break;
                case 270:
                    newx1 = x2;
                    newy1 = y1;
                    newx2 = x2;
                    newy2 = y2;
                    break;
                default:
                    //no rotation
                    newx1 = x1;
                    // Example: (10,20)-(50,25) becomes (10,25)-(50,25), a horizontal line at y2.
                    newy1 = y2;
                    newx2 = x2;
                    newy2 = y2;
                    break;
            }
            return (newx1, newy1, newx2, newy2);
        }


        /// <summary>
        /// Smallest point in X is start of the line, check!
        /// Since tickmarks have a 45 degree angle, finding the smallest X point will describe the bottom left corner
        /// </summary>
        /// <returns>(double x1, double y1, double x2, double y2)</returns>
        public static (double x1, double y1, double x2, double y2) ReorganizeTickmarkPoints(double x1, double y1, double x2, double y2, int rotation)
        {
            double newx1, newy1, newx2, newy2;
            switch (rotation)
            {
                case 90:
                    newx1 = x1;
                    newy1 = y2;
                    newx2 = x2;
                    newy2 = y2 + (x2 - x1);
                    break;
                case 180:
                    // At 180 the start moves left by the height difference, so (30,20),(40,30)
                    // becomes (20,20),(40,30).
                    newx1 = x1 - (y2 - y1);
                    newy1 = y1;
                    newx2 = x2;
                    newy2 = y2;
                    break;
                case 270:
                    newx1 = x1;
                    newy1 = y1 - (x2 - x1);
                    newx2 = x2;
                    newy2 = y1;
                    break;
                default:
                    //no rotation
                    newx1 = x2;
                    newy1 = y1;
                    // The end is offset by the height difference so the stroke rises at 45
                    // degrees: (10,20),(15,30) becomes (15,20),(25,30).
                    newx2 = x2 + (y2 - y1);
                    newy2 = y2;
                    break;
            }
            return (newx1, newy1, newx2, newy2);
        }

        public static StatementPoint GetStatementPointPositionWithRotation(this PdfPageInfo pageInfo, PdfDocumentPosition mousePosition)
        {

            // Uses the same mapping as GetScreenPointWithRotation, but takes the angle and crop
            // box from the page and keeps the mouse position's page number; at 270 and unrotated
            // it uses Height and Width rather than Top.
            var cropBtx = pageInfo.CropBox;
            double newX, newY;
            int rotation = pageInfo.RotationAngle;

            switch (rotation)
            {
                case 90:
                    newX = mousePosition.Point.Y;
                    newY = cropBtx.Top - (cropBtx.Height - mousePosition.Point.X);
                    break;
                case 180:
                    newX = cropBtx.Width - mousePosition.Point.X;
                    newY = mousePosition.Point.Y;
                    break;
                case 270:
                    newX = cropBtx.Height - mousePosition.Point.Y;
                    // Example: Height 792, Width 612 and a mouse position of (100,50) give (742,
                    // 512).
                    newY =  cropBtx.Width - mousePosition.Point.X;
                    break;
                default:
                    //no rotation
                    newX = mousePosition.Point.X;
                    // Unrotated example: Height 792 and mouse Y 100 give Y 692.
                    newY = cropBtx.Height - mousePosition.Point.Y;
                    break;
            }
            return new StatementPoint
            {
                Page = mousePosition.PageNumber,
                X = newX,
                Y = newY
            };

        }
    }
}
