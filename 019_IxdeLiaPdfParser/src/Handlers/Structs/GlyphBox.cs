using System;
using IxdeLia.Pdf.Parser.Models;
using UglyToad.PdfPig.Core;

namespace IxdeLia.Pdf.Parser.Handlers.Structs
{
    /// <summary>
    /// The corners of a glyph's box from the font's ascent to its descent (the same height for every
    /// glyph of a font), in unrotated page space relative to the crop box origin. Its corners keep
    /// their place in the text, so TopLeft is where the text starts on its top edge whatever the
    /// rotation.
    /// </summary>
    internal readonly struct GlyphBox
    {
        /// <summary>
        /// PdfPig gives the box as the page is shown: turned by the page's clockwise rotation, with
        /// its origin at the lower left of the shown crop box. This turns it back.
        /// </summary>
        public GlyphBox(PdfRectangle shownBox, int rotate, double cropWidth, double cropHeight)
        {
            TopLeft = Unrotate(shownBox.TopLeft, rotate, cropWidth, cropHeight);
            TopRight = Unrotate(shownBox.TopRight, rotate, cropWidth, cropHeight);
            BottomLeft = Unrotate(shownBox.BottomLeft, rotate, cropWidth, cropHeight);
        }

        public PdfPoint TopLeft { get; }

        public PdfPoint TopRight { get; }

        public PdfPoint BottomLeft { get; }

        public double Width => Distance(TopLeft, TopRight);

        public double Height => Distance(TopLeft, BottomLeft);

        /// <summary>
        /// Text direction in radians, counter-clockwise, from 0 up to 2π.
        /// </summary>
        public double Angle
        {
            get
            {
                double angle = Math.Atan2(TopRight.Y - TopLeft.Y, TopRight.X - TopLeft.X);
                return angle < 0 ? angle + 2 * Math.PI : angle;
            }
        }

        public OrientedRectangle ToOrientedRectangle()
        {
            return new OrientedRectangle(TopLeft.X, TopLeft.Y, Width, Height, Angle);
        }

        private static PdfPoint Unrotate(PdfPoint shown, int rotate, double cropWidth, double cropHeight)
        {
            switch (rotate)
            {
                case 90:
                    return new PdfPoint(cropWidth - shown.Y, shown.X);
                case 180:
                    return new PdfPoint(cropWidth - shown.X, cropHeight - shown.Y);
                case 270:
                    return new PdfPoint(shown.Y, cropHeight - shown.X);
                default:
                    return shown;
            }
        }

        private static double Distance(PdfPoint a, PdfPoint b)
        {
            return Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
        }
    }
}
