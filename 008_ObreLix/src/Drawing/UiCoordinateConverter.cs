/*
 * Maps page coordinates to client coordinates of a PdfViewer control, reading each page's rotation
 * and crop box from the viewer by page number. Rectangles, lines and tickmark anchors all go
 * through this per-page conversion, and measured text sizes become rectangles at 70% width and 50%
 * height.
 */
using System;
using System.Drawing;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer;
using ObreLix.Resources.Extensions;
using QualeZo.Utils;

namespace ObreLix.Drawing
{
    public class UiCoordinateConverter : ICoordinateConverter, IRotatedPageCoordinateConverter
    {
        public const int MIN_ANGLE = 0;
        public const int MAX_ANGLE = 360;

        private readonly PdfViewer pdfViewer;
        private float TICKMARK_WIDTH_SCALE_FACTOR => 0.7f;
        private float TICKMARK_HEIGHT_SCALE_FACTOR => 0.5f;

        public PdfPage Page { get; set; }

        public UiCoordinateConverter(PdfViewer _pdfViewer)
        {
            pdfViewer = _pdfViewer;
        }

        public Rectangle ConvertRectangleCoordinatesWithRotation(double x1, double y1, double x2, double y2, int pageNumber, double borderSize)
        {
            PdfPageInfo pageInfo = pdfViewer.GetPageInfo(pageNumber);

            return CreateCoordinates(pageInfo, x1, y1, x2, y2, pageNumber, borderSize);
        }

        public Rectangle CreateLineCoordinates(double x1, double y1, double x2, double y2, int pageNumber, double borderSize, int angle)
        {
            //Take the line angle through UI 
            //Remove the rotation angle from the UI
            //Convert to the type 0/90/180/270
            PdfPageInfo pageInfo = pdfViewer.GetPageInfo(pageNumber);
            var lineAngle = MathUtils.RemovePageAngleInTextAngle(angle,pageInfo.RotationAngle);

            (x1, y1, x2, y2) = CoordinateConverterExtension.ReorganizeLinePoints(x1, y1, x2, y2, lineAngle);

            return CreateCoordinates(pageInfo, x1, y1, x2, y2, pageNumber, borderSize);
        }

        /// <summary>
        /// The text angle is taken relative to the page rotation, and a negative result is wrapped
        /// by 360: a rotation of 90 and an angle of 180 give -90, which becomes 270. Width and
        /// height are x2−x1 and y2−y1 after reordering, truncated to int.
        /// </summary>
        public Rectangle ConvertTickmarkCoordinatesWithRotation(double x1, double y1, double x2, double y2, int pageNumber, int angle)
        {
            int textAngle = pdfViewer.GetPageInfo(pageNumber).RotationAngle - angle;

            //Round min angle
            if (textAngle < 0)
                textAngle = MAX_ANGLE + textAngle;

            (x1, y1, x2, y2) = CoordinateConverterExtension.ReorganizeTickmarkPoints(x1, y1, x2, y2, textAngle);

            var tickmarkLocation = new Rectangle((int)x1, (int)y1, (int)(x2 - x1), (int)(y2 - y1));
            return tickmarkLocation;
        }
        /// <summary>
        /// A measured size of 100×20 becomes 70×10, with its top at y − 10/2.2 − 1 (about y − 5.5),
        /// so the box sits almost centred on y.
        /// </summary>
        public RectangleF StringSizeToRectangleF(SizeF stringSize, float x, float y)
        {
            stringSize = new SizeF(stringSize.Width * TICKMARK_WIDTH_SCALE_FACTOR, stringSize.Height * TICKMARK_HEIGHT_SCALE_FACTOR);
            return new RectangleF(
                x, y - stringSize.Height / 2.2f - 1,
                stringSize.Width, stringSize.Height);
        }
        
        /// <summary>
        /// The page size is the crop box's top-right point, rounded to int by Convert.ToInt32.
        /// </summary>
        public (int, int) GetPageWidthHeight(int pageNumber)
        {
            PdfPoint x = pdfViewer.GetPageInfo(pageNumber).CropBox.TopRight;
            var position = new PdfDocumentPosition(pageNumber, x);
            return (Convert.ToInt32(position.Point.X), Convert.ToInt32(position.Point.Y));
        }

        /// <summary>
        /// Rotates each corner within the crop box and maps it to a viewer client point. Taking min
        /// and max makes corner order irrelevant, and half the border pads each side: client points
        /// (100,50) and (40,80) with a border of 2 give left 39, top 49, right 101, bottom 81.
        /// </summary>
        private Rectangle CreateCoordinates(PdfPageInfo pageInfo, double x1, double y1, double x2, double y2, int pageNumber, double borderSize)
        {
            PdfPoint start = pageInfo.CropBox.GetScreenPointWithRotation(x1, y1, pageInfo.RotationAngle);
            var position = new PdfDocumentPosition(pageNumber, start);
            PointF tl = pdfViewer.GetClientPoint(position);

            PdfPoint end = pageInfo.CropBox.GetScreenPointWithRotation(x2, y2, pageInfo.RotationAngle);
            position = new PdfDocumentPosition(pageNumber, end);
            PointF br = pdfViewer.GetClientPoint(position);

            return Rectangle.FromLTRB(
                (int)(System.Math.Min(tl.X, br.X) - borderSize / 2),
                (int)(System.Math.Min(tl.Y, br.Y) - borderSize / 2),
                (int)(System.Math.Max(tl.X, br.X) + borderSize / 2),
                (int)(System.Math.Max(tl.Y, br.Y) + borderSize / 2)
                );
        }
    }
}
