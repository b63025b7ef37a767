// Stand-in for the DevExpress.Pdf value types (PdfPoint, PdfRectangle, PdfOrientedRectangle, PdfPageWord,
// PdfDocumentPosition, PdfPageInfo, PdfRGBColor, PdfStringFormat, PdfGraphicsJpegImageQuality) that 006 and 008 call.
using System;
using System.Collections.Generic;

namespace DevExpress.Pdf
{
    /// <summary>
    /// A point in page coordinates (points, origin at the bottom left, y upwards).
    /// </summary>
    public struct PdfPoint
    {
        public PdfPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }

    /// <summary>
    /// A page box in page coordinates; the corners are put in order whatever order they are given in.
    /// </summary>
    public class PdfRectangle
    {
        public PdfRectangle(double left, double bottom, double right, double top)
        {
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
            Bottom = Math.Min(bottom, top);
            Top = Math.Max(bottom, top);
        }

        public double Left { get; }

        public double Bottom { get; }

        public double Right { get; }

        public double Top { get; }

        public double Width => Right - Left;

        public double Height => Top - Bottom;

        public PdfPoint TopRight => new PdfPoint(Right, Top);
    }

    /// <summary>
    /// A rectangle turned by Angle (radians, counter-clockwise) around its top-left corner (Left, Top).
    /// </summary>
    public class PdfOrientedRectangle
    {
        public PdfOrientedRectangle(double left, double top, double width, double height, double angle)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            Angle = angle;
        }

        public double Left { get; }

        public double Top { get; }

        public double Width { get; }

        public double Height { get; }

        public double Angle { get; }
    }

    /// <summary>
    /// A word of a page's text layer with its 1-based page number and its rectangles.
    /// </summary>
    public class PdfPageWord
    {
        public PdfPageWord(int pageNumber, IList<PdfOrientedRectangle> rectangles)
        {
            PageNumber = pageNumber;
            Rectangles = rectangles;
        }

        public int PageNumber { get; }

        public IList<PdfOrientedRectangle> Rectangles { get; }
    }

    public class PdfDocumentPosition
    {
        public PdfDocumentPosition(int pageNumber, PdfPoint point)
        {
            PageNumber = pageNumber;
            Point = point;
        }

        public int PageNumber { get; }

        public PdfPoint Point { get; }
    }

    /// <summary>
    /// What a viewer reports about one page: its crop box and its own rotation.
    /// </summary>
    public class PdfPageInfo
    {
        public PdfPageInfo(PdfRectangle cropBox, int rotationAngle)
        {
            CropBox = cropBox;
            RotationAngle = rotationAngle;
        }

        public PdfRectangle CropBox { get; }

        public int RotationAngle { get; }
    }

    /// <summary>
    /// A colour with red, green and blue parts from 0 to 1.
    /// </summary>
    public class PdfRGBColor
    {
        public PdfRGBColor(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }
    }

    /// <summary>
    /// Layout of drawn strings: GenericDefault wraps words within the layout width, left and top aligned.
    /// </summary>
    public class PdfStringFormat
    {
        public static PdfStringFormat GenericDefault => new PdfStringFormat();
    }

    public enum PdfGraphicsJpegImageQuality
    {
        Medium,
        Highest
    }
}
