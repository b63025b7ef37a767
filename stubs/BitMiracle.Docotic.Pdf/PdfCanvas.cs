// Stand-in for BitMiracle.Docotic.Pdf.PdfCanvas and its brush, pen and colour types of the
// BitMiracle.Docotic.Pdf package (not served). The canvas writes PDF content operators in the
// top-left space of the page's crop box (y grows downwards); when the document is saved they become
// the page's content stream (replacing it after Clear, else added after it) through PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;

namespace BitMiracle.Docotic.Pdf
{
    public enum PdfLineCap
    {
        ButtCap,
        RoundCap,
        ProjectingSquareCap,
    }

    public enum PdfLineJoin
    {
        Miter,
        Round,
        Bevel,
    }

    public abstract class PdfColor
    {
    }

    public sealed class PdfRgbColor : PdfColor
    {
        public PdfRgbColor(int r, int g, int b)
        {
            R = Math.Clamp(r, 0, 255);
            G = Math.Clamp(g, 0, 255);
            B = Math.Clamp(b, 0, 255);
        }

        internal int R { get; }
        internal int G { get; }
        internal int B { get; }
    }

    /// <summary>
    /// A pattern object of the document, used as a fill or stroke colour.
    /// </summary>
    public sealed class PdfPattern
    {
        internal PdfPattern(PdfDictionary dict)
        {
            Dict = dict;
        }

        internal PdfDictionary Dict { get; }
    }

    public sealed class PdfDashPattern
    {
        internal PdfDashPattern()
        {
            Dashes = Array.Empty<double>();
        }

        internal PdfDashPattern(double[] dashes, double phase)
        {
            Dashes = dashes ?? Array.Empty<double>();
            Phase = phase;
        }

        internal double[] Dashes { get; }
        internal double Phase { get; }
    }

    public sealed class PdfBrush
    {
        public PdfColor Color { get; set; } = new PdfRgbColor(0, 0, 0);
        public int Opacity { get; set; } = 100;
        public PdfPattern Pattern { get; set; }

        internal PdfBrush Clone()
        {
            return (PdfBrush)MemberwiseClone();
        }
    }

    public sealed class PdfPen
    {
        public PdfColor Color { get; set; } = new PdfRgbColor(0, 0, 0);
        public PdfPattern Pattern { get; set; }
        public PdfDashPattern DashPattern { get; set; } = new PdfDashPattern();
        public PdfLineCap EndCap { get; set; }
        public PdfLineJoin LineJoin { get; set; }
        public double MiterLimit { get; set; } = 10;
        public int Opacity { get; set; } = 100;
        public double Width { get; set; } = 1;

        internal PdfPen Clone()
        {
            return (PdfPen)MemberwiseClone();
        }
    }

    public sealed class PdfCanvas
    {
        private readonly PdfDocument owner;
        private readonly PdfPage page;
        private readonly StringBuilder ops = new StringBuilder();
        private readonly StringBuilder path = new StringBuilder();
        private readonly Stack<object[]> saved = new Stack<object[]>();
        private readonly Dictionary<(int, int), PdfDictionary> opacityStates = new Dictionary<(int, int), PdfDictionary>();
        private PdfMatrix matrix = PdfMatrix.Identity;
        private PdfPoint currentPosition;
        private bool cleared;
        private bool opacityUsed;

        internal PdfCanvas(PdfDocument owner, PdfPage page)
        {
            this.owner = owner;
            this.page = page;
        }

        public PdfBrush Brush { get; private set; } = new PdfBrush();
        public PdfPen Pen { get; private set; } = new PdfPen();
        public PdfTextRenderingMode TextRenderingMode { get; set; }
        public PdfPoint TextPosition { get; set; }
        public double FontSize { get; set; } = 12;
        public PdfFont Font { get; set; }
        public double CharacterSpacing { get; set; }
        public double WordSpacing { get; set; }
        public double TextHorizontalScaling { get; set; } = 100;
        public PdfMatrix TransformationMatrix => matrix;

        public PdfPoint CurrentPosition
        {
            get => currentPosition;
            set
            {
                // Moving to the point the open path already ends at continues that path.
                if (path.Length == 0 || Math.Abs(value.X - currentPosition.X) > 1e-6 || Math.Abs(value.Y - currentPosition.Y) > 1e-6)
                {
                    path.Append(F(value.X)).Append(' ').Append(F(value.Y)).Append(" m\n");
                }
                currentPosition = value;
            }
        }

        /// <summary>
        /// Removes the page's content; what is drawn afterwards replaces it when the document is saved.
        /// </summary>
        public void Clear()
        {
            ops.Clear();
            path.Clear();
            saved.Clear();
            matrix = PdfMatrix.Identity;
            cleared = true;
        }

        public void SaveState()
        {
            saved.Push(new object[] { matrix, Brush.Clone(), Pen.Clone(), TextRenderingMode, TextPosition, FontSize, Font, CharacterSpacing, WordSpacing, TextHorizontalScaling });
            ops.Append("q\n");
        }

        public void RestoreState()
        {
            if (saved.Count == 0)
            {
                return;
            }
            object[] s = saved.Pop();
            matrix = (PdfMatrix)s[0];
            Brush = (PdfBrush)s[1];
            Pen = (PdfPen)s[2];
            TextRenderingMode = (PdfTextRenderingMode)s[3];
            TextPosition = (PdfPoint)s[4];
            FontSize = (double)s[5];
            Font = (PdfFont)s[6];
            CharacterSpacing = (double)s[7];
            WordSpacing = (double)s[8];
            TextHorizontalScaling = (double)s[9];
            path.Clear();
            ops.Append("Q\n");
        }

        public void Transform(PdfMatrix m)
        {
            ops.Append(Cm(m));
            matrix = m.Then(matrix);
        }

        public void TranslateTransform(double x, double y)
        {
            Transform(new PdfMatrix(1, 0, 0, 1, x, y));
        }

        public void ResetTransform()
        {
            PdfMatrix inverse = matrix.Inverse();
            if (inverse != null)
            {
                ops.Append(Cm(inverse));
            }
            matrix = PdfMatrix.Identity;
        }

        public void ResetPath()
        {
            path.Clear();
        }

        public void AppendLineTo(double x, double y)
        {
            AppendLineTo(new PdfPoint(x, y));
        }

        public void AppendLineTo(PdfPoint point)
        {
            path.Append(F(point.X)).Append(' ').Append(F(point.Y)).Append(" l\n");
            currentPosition = point;
        }

        public void AppendCurveTo(PdfPoint firstControl, PdfPoint secondControl, PdfPoint end)
        {
            path.Append(string.Join(" ", new[] { firstControl, secondControl, end }.Select(p => F(p.X) + " " + F(p.Y)))).Append(" c\n");
            currentPosition = end;
        }

        public void AppendRectangle(RectangleF bounds)
        {
            path.Append(F(bounds.X)).Append(' ').Append(F(bounds.Y)).Append(' ').Append(F(bounds.Width)).Append(' ').Append(F(bounds.Height)).Append(" re\n");
            currentPosition = new PdfPoint(bounds.X, bounds.Y);
        }

        public void ClosePath()
        {
            path.Append("h\n");
        }

        public void SetClip(PdfFillMode mode)
        {
            Paint(mode == PdfFillMode.Winding ? "W n" : "W* n", false, false);
        }

        public void FillPath(PdfFillMode mode)
        {
            Paint(mode == PdfFillMode.Winding ? "f" : "f*", true, false);
        }

        public void FillAndStrokePath(PdfFillMode mode)
        {
            Paint(mode == PdfFillMode.Winding ? "B" : "B*", true, true);
        }

        public void StrokePath()
        {
            Paint("S", false, true);
        }

        /// <summary>
        /// Draws the image into the unit square whose top-left corner is at (x, y), turned by
        /// angle degrees about that corner; the current transformation gives it its size.
        /// </summary>
        public void DrawImage(PdfImage image, double x, double y, double angle)
        {
            PdfDictionary xobject = image.XObject(owner.Options.XObjectCache.Enabled);
            if (xobject == null)
            {
                return;
            }
            State(true, false);
            string name = owner.ResourceName(page.Raw, "/XObject", xobject, "/DI");
            double radians = angle * Math.PI / 180;
            ops.Append("q\n").Append(Cm(new PdfMatrix(Math.Cos(radians), Math.Sin(radians), -Math.Sin(radians), Math.Cos(radians), x, y)))
                .Append("1 0 0 -1 0 1 cm\n").Append(name).Append(" Do\nQ\n");
        }

        /// <summary>
        /// Shows the characters from TextPosition, each at its own distance along the baseline.
        /// </summary>
        public void DrawString(PdfCharacterCode[] codes)
        {
            PdfFont font = Font ?? PdfFont.Standard(owner);
            int mode = (int)TextRenderingMode;
            State(mode == 0 || mode == 2 || mode == 4 || mode == 6, mode == 1 || mode == 2 || mode == 5 || mode == 6);
            ops.Append("BT\n").Append(owner.ResourceName(page.Raw, "/Font", font.Dict, "/DF")).Append(' ').Append(F(FontSize)).Append(" Tf\n")
                .Append(F(CharacterSpacing)).Append(" Tc ").Append(F(WordSpacing)).Append(" Tw ").Append(F(TextHorizontalScaling)).Append(" Tz ")
                .Append(mode).Append(" Tr\n");
            foreach (PdfCharacterCode code in codes)
            {
                ops.Append("1 0 0 -1 ").Append(F(TextPosition.X + code.Offset)).Append(' ').Append(F(TextPosition.Y)).Append(" Tm <")
                    .Append(Convert.ToHexString(code.Bytes)).Append("> Tj\n");
            }
            ops.Append("ET\n");
        }

        internal void Flush()
        {
            if (ops.Length == 0 && !cleared)
            {
                return;
            }
            var (left, top) = page.Origin;
            string content = "q 1 0 0 -1 " + F(left) + " " + F(top) + " cm\n" + ops + string.Concat(Enumerable.Repeat("Q\n", saved.Count)) + "Q\n";
            owner.AppendContent(page.Raw, content, cleared);
            ops.Clear();
            saved.Clear();
            matrix = PdfMatrix.Identity;
            cleared = false;
        }

        private void Paint(string op, bool fill, bool stroke)
        {
            State(fill, stroke);
            ops.Append(path).Append(op).Append('\n');
            path.Clear();
        }

        /// <summary>
        /// Writes the brush and/or pen as graphics state before an object is painted.
        /// </summary>
        private void State(bool fill, bool stroke)
        {
            if (fill)
            {
                ops.Append(ColorOps(Brush.Color, Brush.Pattern, false));
            }
            if (stroke)
            {
                ops.Append(F(Pen.Width)).Append(" w ").Append((int)Pen.EndCap).Append(" J ").Append((int)Pen.LineJoin).Append(" j ")
                    .Append(F(Pen.MiterLimit)).Append(" M [").Append(string.Join(" ", Pen.DashPattern.Dashes.Select(F))).Append("] ")
                    .Append(F(Pen.DashPattern.Phase)).Append(" d\n").Append(ColorOps(Pen.Color, Pen.Pattern, true));
            }
            if (Brush.Opacity != 100 || Pen.Opacity != 100 || opacityUsed)
            {
                opacityUsed = true;
                var key = (Math.Clamp(Brush.Opacity, 0, 100), Math.Clamp(Pen.Opacity, 0, 100));
                if (!opacityStates.TryGetValue(key, out PdfDictionary state))
                {
                    state = new PdfDictionary(owner.Doc);
                    state.Elements.SetName("/Type", "/ExtGState");
                    state.Elements.SetReal("/ca", key.Item1 / 100.0);
                    state.Elements.SetReal("/CA", key.Item2 / 100.0);
                    opacityStates[key] = state;
                }
                ops.Append(owner.ResourceName(page.Raw, "/ExtGState", state, "/DGS")).Append(" gs\n");
            }
        }

        private string ColorOps(PdfColor color, PdfPattern pattern, bool stroke)
        {
            if (pattern != null)
            {
                return (stroke ? "/Pattern CS " : "/Pattern cs ") + owner.ResourceName(page.Raw, "/Pattern", pattern.Dict, "/DP") + (stroke ? " SCN\n" : " scn\n");
            }
            if (color is PdfRgbColor rgb)
            {
                return F(rgb.R / 255.0) + " " + F(rgb.G / 255.0) + " " + F(rgb.B / 255.0) + (stroke ? " RG\n" : " rg\n");
            }
            return string.Empty;
        }

        private static string Cm(PdfMatrix m)
        {
            return string.Join(" ", new[] { m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY }.Select(F)) + " cm\n";
        }

        private static string F(double value)
        {
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }
}
