// Stand-in for DevExpress.Pdf.PdfGraphics that 006 and 008 call: drawing is recorded in world units (top-left origin,
// y downwards, on the unrotated page) and played onto a page through PDFsharp's XGraphics.
// The System.Drawing arguments (Font, Brush, Pen, Image) only exist on Windows under .NET 10.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DevExpress.Pdf.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace DevExpress.Pdf
{
    public class PdfGraphics : IDisposable
    {
        private readonly List<Action<XGraphics, double>> commands = new();

        static PdfGraphics()
        {
            if (OperatingSystem.IsWindows() && GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            }
        }

        public bool ConvertImagesToJpeg { get; set; }

        public PdfGraphicsJpegImageQuality JpegImageQuality { get; set; } = PdfGraphicsJpegImageQuality.Highest;

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            XPen xpen = ToXPen(pen);
            commands.Add((g, s) => g.DrawLine(xpen, x1, y1, x2, y2));
        }

        public void DrawRectangle(Pen pen, RectangleF rect)
        {
            XPen xpen = ToXPen(pen);
            commands.Add((g, s) => g.DrawRectangle(xpen, rect.X, rect.Y, rect.Width, rect.Height));
        }

        public void FillRectangle(Brush brush, RectangleF rect)
        {
            XBrush xbrush = ToXBrush(brush);
            commands.Add((g, s) => g.DrawRectangle(xbrush, rect.X, rect.Y, rect.Width, rect.Height));
        }

        public void DrawString(string text, Font font, Brush brush, float x, float y)
        {
            XBrush xbrush = ToXBrush(brush);
            commands.Add((g, s) => g.DrawString(text, ToXFont(font, s), xbrush, x, y, XStringFormats.TopLeft));
        }

        /// <summary>
        /// Draws the text word-wrapped within the layout width, from the top-left corner of the layout box.
        /// </summary>
        public void DrawString(string text, Font font, Brush brush, RectangleF layout, PdfStringFormat format)
        {
            XBrush xbrush = ToXBrush(brush);
            commands.Add((g, s) =>
            {
                XFont xfont = ToXFont(font, s);
                double lineHeight = xfont.GetHeight();
                List<string> lines = TextWrap.Lines(text, layout.Width, line => g.MeasureString(line, xfont).Width);
                for (int i = 0; i < lines.Count; i++)
                {
                    g.DrawString(lines[i], xfont, xbrush, layout.X, layout.Y + i * lineHeight, XStringFormats.TopLeft);
                }
            });
        }

        public SizeF MeasureString(string text, Font font)
        {
            return MeasureString(text, font, new SizeF(float.MaxValue, float.MaxValue), PdfStringFormat.GenericDefault, 72, 72);
        }

        /// <summary>
        /// The size, in world units at the given resolution, that the text takes when wrapped within the layout width.
        /// </summary>
        public SizeF MeasureString(string text, Font font, SizeF layoutArea, PdfStringFormat format, double dpiX, double dpiY)
        {
            XGraphics g = XGraphics.CreateMeasureContext(new XSize(100000, 100000), XGraphicsUnit.Point, XPageDirection.Downwards);
            XFont xfont = ToXFont(font, dpiY / 72);
            List<string> lines = TextWrap.Lines(text ?? string.Empty, layoutArea.Width, line => g.MeasureString(line, xfont).Width);
            double width = lines.Select(line => g.MeasureString(line, xfont).Width).DefaultIfEmpty(0).Max();
            return new SizeF((float)width, (float)(lines.Count * xfont.GetHeight()));
        }

        /// <summary>
        /// Images are embedded as PNG, or as JPEG at JpegImageQuality when ConvertImagesToJpeg is set.
        /// </summary>
        public void DrawImage(Image image, RectangleF rect)
        {
            using MemoryStream stream = new();
            if (ConvertImagesToJpeg)
            {
                long quality = JpegImageQuality == PdfGraphicsJpegImageQuality.Medium ? 50 : 100;
                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                using EncoderParameters parameters = new(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                image.Save(stream, jpeg, parameters);
            }
            else
            {
                image.Save(stream, ImageFormat.Png);
            }

            byte[] bytes = stream.ToArray();
            commands.Add((g, s) =>
            {
                using XImage ximage = XImage.FromStream(new MemoryStream(bytes));
                g.DrawImage(ximage, rect.X, rect.Y, rect.Width, rect.Height);
            });
        }

        public void RotateTransform(float degree)
        {
            commands.Add((g, s) => g.RotateTransform(degree));
        }

        public void TranslateTransform(float dx, float dy)
        {
            commands.Add((g, s) => g.TranslateTransform(dx, dy));
        }

        /// <summary>
        /// Plays the drawing onto the page over its content; world units are pixels at the given resolution, measured
        /// from the top-left corner of the crop box of the unrotated page.
        /// </summary>
        public void AddToPageForeground(PdfPage page, double dpiX, double dpiY)
        {
            PdfSharp.Pdf.PdfPage target = page.Page;
            PdfRectangle crop = page.CropBox;
            PdfRectangle media = page.MediaBox;
            int rotate = target.Rotate;
            // XGraphics turns its drawing on rotated pages; the callers draw on the unrotated page.
            target.Rotate = 0;
            target.Orientation = PdfSharp.PageOrientation.Portrait;
            try
            {
                using XGraphics g = XGraphics.FromPdfPage(target, XGraphicsPdfPageOptions.Append);
                g.TranslateTransform(crop.Left - media.Left, media.Top - crop.Top);
                g.ScaleTransform(72 / dpiX, 72 / dpiY);
                foreach (Action<XGraphics, double> command in commands)
                {
                    command(g, dpiY / 72);
                }
            }
            finally
            {
                target.Rotate = rotate;
                page.Owner.Changed();
            }
        }

        public void Dispose()
        {
            commands.Clear();
        }

        private static XFont ToXFont(Font font, double scale)
        {
            XFontStyleEx style = (font.Bold ? XFontStyleEx.Bold : 0) | (font.Italic ? XFontStyleEx.Italic : 0)
                | (font.Underline ? XFontStyleEx.Underline : 0) | (font.Strikeout ? XFontStyleEx.Strikeout : 0);
            return new XFont(font.Name, font.SizeInPoints * scale, style);
        }

        private static XBrush ToXBrush(Brush brush)
        {
            return new XSolidBrush(brush is SolidBrush solid ? ToXColor(solid.Color) : XColors.Black);
        }

        private static XPen ToXPen(Pen pen)
        {
            return new XPen(ToXColor(pen.Color), pen.Width);
        }

        private static XColor ToXColor(Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}

namespace DevExpress.Pdf.Drawing
{
    /// <summary>
    /// Word wrapping shared by drawing and measuring.
    /// </summary>
    internal static class TextWrap
    {
        /// <summary>
        /// Splits the text into lines at line breaks and between words so that each line fits the width; a word
        /// wider than the width stands on a line of its own.
        /// </summary>
        public static List<string> Lines(string text, double width, Func<string, double> measure)
        {
            List<string> lines = new();
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = null;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line == null ? word : line + " " + word;
                    if (line != null && measure(candidate) > width)
                    {
                        lines.Add(line);
                        candidate = word;
                    }

                    line = candidate;
                }

                lines.Add(line ?? string.Empty);
            }

            return lines;
        }
    }
}
