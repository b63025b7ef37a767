// Stand-in for BitMiracle.Docotic.Pdf.PdfPage and the page objects it reports (PdfPageObject,
// PdfPath, PdfTextData, PdfPaintedImage and their segment, brush and pen data) of the
// BitMiracle.Docotic.Pdf package (not served). Page content is read with PdfPig 0.1.16 and given in
// the top-left coordinate space of the crop box (y grows downwards), the space PdfCanvas draws in.
// Objects come as paths, then images, then text; text is grouped into runs of letters on one
// baseline with the same font, size and colour.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics.Colors;
using PigPath = UglyToad.PdfPig.Graphics.PdfPath;
using PigPoint = UglyToad.PdfPig.Core.PdfPoint;

namespace BitMiracle.Docotic.Pdf
{
    public sealed class PdfPage
    {
        private readonly PdfDocument owner;
        private readonly int index;
        private PdfCanvas canvas;

        internal PdfPage(PdfDocument owner, int index)
        {
            this.owner = owner;
            this.index = index;
        }

        public PdfCanvas Canvas => canvas ??= new PdfCanvas(owner, this);

        internal PdfSharp.Pdf.PdfPage Raw => owner.Doc.Pages[index];

        internal UglyToad.PdfPig.Content.Page Read => owner.Reader.GetPage(index + 1);

        /// <summary>
        /// Left and top edges of the crop box in PDF user space.
        /// </summary>
        internal (double Left, double Top) Origin
        {
            get
            {
                var box = Raw.Elements.ContainsKey("/CropBox") ? Raw.Elements.GetRectangle("/CropBox") : Raw.MediaBox;
                return (Math.Min(box.X1, box.X2), Math.Max(box.Y1, box.Y2));
            }
        }

        public IEnumerable<PdfPaintedImage> GetPaintedImages()
        {
            return Read.GetImages().Select(image => new PdfPaintedImage(this, owner.ImageFor(image), image)).ToList();
        }

        public IEnumerable<PdfPageObject> GetObjects()
        {
            var page = Read;
            var objects = new List<PdfPageObject>();
            objects.AddRange(page.Paths.Where(p => p.IsFilled || p.IsStroked).Select(p => new PdfPath(this, p)));
            objects.AddRange(GetPaintedImages());
            List<Letter> run = null;
            foreach (Letter letter in page.Letters)
            {
                if (run != null && SameRun(run[run.Count - 1], letter))
                {
                    run.Add(letter);
                    continue;
                }
                if (run != null)
                {
                    objects.Add(new PdfTextData(this, run));
                }
                run = new List<Letter> { letter };
            }
            if (run != null)
            {
                objects.Add(new PdfTextData(this, run));
            }
            return objects;
        }

        internal PdfPoint ToTopLeft(PigPoint point)
        {
            var (left, top) = Origin;
            return new PdfPoint(point.X - left, top - point.Y);
        }

        internal RectangleF ToTopLeft(IEnumerable<PigPoint> corners)
        {
            var points = corners.Select(ToTopLeft).ToList();
            if (points.Count == 0)
            {
                return RectangleF.Empty;
            }
            double x = points.Min(p => p.X), y = points.Min(p => p.Y);
            return new RectangleF((float)x, (float)y, (float)(points.Max(p => p.X) - x), (float)(points.Max(p => p.Y) - y));
        }

        internal PdfFont FontFor(Letter letter)
        {
            return PdfFont.Find(owner, letter, Raw);
        }

        internal void FlushCanvas()
        {
            canvas?.Flush();
        }

        private static bool SameRun(Letter a, Letter b)
        {
            (double dx, double dy) = Direction(a);
            (double bx, double by) = Direction(b);
            double ox = b.StartBaseLine.X - a.StartBaseLine.X, oy = b.StartBaseLine.Y - a.StartBaseLine.Y;
            return a.FontName == b.FontName && Math.Abs(a.PointSize - b.PointSize) < 0.01 && a.RenderingMode == b.RenderingMode
                && Equals(a.FillColor, b.FillColor) && Equals(a.StrokeColor, b.StrokeColor)
                && Math.Abs(dx - bx) < 0.01 && Math.Abs(dy - by) < 0.01
                && Math.Abs(ox * dy - oy * dx) < 0.5 && ox * dx + oy * dy >= 0;
        }

        /// <summary>
        /// Unit vector of the letter's baseline in PDF user space.
        /// </summary>
        internal static (double X, double Y) Direction(Letter letter)
        {
            double x = letter.EndBaseLine.X - letter.StartBaseLine.X, y = letter.EndBaseLine.Y - letter.StartBaseLine.Y;
            double length = Math.Sqrt(x * x + y * y);
            if (length < 1e-6)
            {
                switch (letter.TextOrientation)
                {
                    case TextOrientation.Rotate90: return (0, 1);
                    case TextOrientation.Rotate180: return (-1, 0);
                    case TextOrientation.Rotate270: return (0, -1);
                    default: return (1, 0);
                }
            }
            return (x / length, y / length);
        }

        internal static PdfColor ColorOf(IColor color)
        {
            if (color == null || color is PatternColor)
            {
                return null;
            }
            var (r, g, b) = color.ToRGBValues();
            return new PdfRgbColor((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255));
        }

        /// <summary>
        /// The page's pattern resource that a pattern colour PdfPig read paints with: the entry of the
        /// same pattern type whose dictionary holds the same keys. Null for other colours.
        /// </summary>
        internal PdfPattern PatternOf(IColor color)
        {
            if (!(color is PatternColor pattern))
            {
                return null;
            }
            var keys = pattern.PatternDictionary.Data.Keys.Where(k => k != "Length").Select(k => "/" + k).OrderBy(k => k, StringComparer.Ordinal);
            PdfSharp.Pdf.PdfDictionary patterns = Raw.Resources.Elements.GetDictionary("/Pattern");
            foreach (string name in patterns?.Elements.Keys ?? Array.Empty<string>())
            {
                PdfSharp.Pdf.PdfDictionary candidate = patterns.Elements.GetDictionary(name);
                if (candidate != null && candidate.Elements.GetInteger("/PatternType") == (int)pattern.PatternType
                    && candidate.Elements.Keys.Where(k => k != "/Length").OrderBy(k => k, StringComparer.Ordinal).SequenceEqual(keys))
                {
                    return new PdfPattern(candidate);
                }
            }
            return null;
        }
    }

    public struct PdfPoint
    {
        public static readonly PdfPoint Empty = new PdfPoint(0, 0);

        public PdfPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// An affine matrix [M11 M12 M21 M22 OffsetX OffsetY] in PDF's row-vector convention.
    /// </summary>
    public sealed class PdfMatrix
    {
        internal PdfMatrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        internal double M11 { get; }
        internal double M12 { get; }
        internal double M21 { get; }
        internal double M22 { get; }
        internal double OffsetX { get; }
        internal double OffsetY { get; }

        internal static PdfMatrix Identity => new PdfMatrix(1, 0, 0, 1, 0, 0);

        /// <summary>
        /// This matrix applied first, then other.
        /// </summary>
        internal PdfMatrix Then(PdfMatrix o)
        {
            return new PdfMatrix(M11 * o.M11 + M12 * o.M21, M11 * o.M12 + M12 * o.M22,
                M21 * o.M11 + M22 * o.M21, M21 * o.M12 + M22 * o.M22,
                OffsetX * o.M11 + OffsetY * o.M21 + o.OffsetX, OffsetX * o.M12 + OffsetY * o.M22 + o.OffsetY);
        }

        internal PdfMatrix Inverse()
        {
            double det = M11 * M22 - M12 * M21;
            if (Math.Abs(det) < 1e-12)
            {
                return null;
            }
            return new PdfMatrix(M22 / det, -M12 / det, -M21 / det, M11 / det,
                (M21 * OffsetY - M22 * OffsetX) / det, (M12 * OffsetX - M11 * OffsetY) / det);
        }
    }

    public enum PdfPageObjectType
    {
        Text,
        Image,
        Path,
    }

    public enum PdfDrawMode
    {
        Fill,
        Stroke,
        FillAndStroke,
    }

    public enum PdfFillMode
    {
        Winding,
        Alternate,
    }

    public enum PdfPathSegmentType
    {
        Point,
        Line,
        Bezier,
        Rectangle,
        ClosePath,
    }

    /// <summary>
    /// The clip paths in force for an object. PdfPig reports objects without their clip, so the
    /// region read from a page holds no paths.
    /// </summary>
    public sealed class PdfClipRegion
    {
        internal PdfClipRegion(IReadOnlyList<PdfPath> paths)
        {
            IntersectedPaths = paths;
        }

        public IReadOnlyList<PdfPath> IntersectedPaths { get; }
    }

    public abstract class PdfPageObject
    {
        protected PdfPageObject(PdfPageObjectType type)
        {
            Type = type;
            ClipRegion = new PdfClipRegion(new List<PdfPath>());
        }

        public PdfPageObjectType Type { get; }
        public PdfClipRegion ClipRegion { get; }
    }

    public class PdfPathSegment
    {
        internal PdfPathSegment(PdfPathSegmentType type)
        {
            Type = type;
        }

        public PdfPathSegmentType Type { get; }
    }

    public sealed class PdfPointSegment : PdfPathSegment
    {
        internal PdfPointSegment(PdfPoint value) : base(PdfPathSegmentType.Point)
        {
            Value = value;
        }

        public PdfPoint Value { get; }
    }

    public sealed class PdfLineSegment : PdfPathSegment
    {
        internal PdfLineSegment(PdfPoint start, PdfPoint end) : base(PdfPathSegmentType.Line)
        {
            Start = start;
            End = end;
        }

        public PdfPoint Start { get; }
        public PdfPoint End { get; }
    }

    public sealed class PdfBezierSegment : PdfPathSegment
    {
        internal PdfBezierSegment(PdfPoint start, PdfPoint firstControl, PdfPoint secondControl, PdfPoint end) : base(PdfPathSegmentType.Bezier)
        {
            Start = start;
            FirstControl = firstControl;
            SecondControl = secondControl;
            End = end;
        }

        public PdfPoint Start { get; }
        public PdfPoint FirstControl { get; }
        public PdfPoint SecondControl { get; }
        public PdfPoint End { get; }
    }

    public sealed class PdfRectangleSegment : PdfPathSegment
    {
        internal PdfRectangleSegment(RectangleF bounds) : base(PdfPathSegmentType.Rectangle)
        {
            Bounds = bounds;
        }

        public RectangleF Bounds { get; }
    }

    public sealed class PdfSubpath
    {
        internal PdfSubpath(IReadOnlyList<PdfPathSegment> segments)
        {
            Segments = segments;
        }

        public IReadOnlyList<PdfPathSegment> Segments { get; }
    }

    /// <summary>
    /// Colour or pattern of a fill. PdfPig reports no graphics-state opacity, so it is the PDF default (opaque).
    /// </summary>
    public sealed class PdfBrushInfo
    {
        internal PdfBrushInfo(PdfColor color, PdfPattern pattern)
        {
            Color = color;
            Pattern = pattern;
        }

        public PdfColor Color { get; }
        public int Opacity { get; } = 100;
        public PdfPattern Pattern { get; }
    }

    /// <summary>
    /// Colour, pattern and line style of a stroke. PdfPig reports no opacity or miter limit, so those are the PDF defaults.
    /// </summary>
    public sealed class PdfPenInfo
    {
        internal PdfPenInfo(PdfColor color, PdfPattern pattern, double width, PdfDashPattern dashPattern, PdfLineCap endCap, PdfLineJoin lineJoin)
        {
            Color = color;
            Pattern = pattern;
            Width = width;
            DashPattern = dashPattern;
            EndCap = endCap;
            LineJoin = lineJoin;
        }

        public PdfColor Color { get; }
        public PdfPattern Pattern { get; }
        public PdfDashPattern DashPattern { get; }
        public PdfLineCap EndCap { get; }
        public PdfLineJoin LineJoin { get; }
        public double MiterLimit { get; } = 10;
        public int Opacity { get; } = 100;
        public double Width { get; }
    }

    /// <summary>
    /// A filled and/or stroked path; its points are already in page space, so its matrix is identity.
    /// </summary>
    public sealed class PdfPath : PdfPageObject
    {
        internal PdfPath(PdfPage page, PigPath path) : base(PdfPageObjectType.Path)
        {
            var subpaths = new List<PdfSubpath>();
            foreach (UglyToad.PdfPig.Core.PdfSubpath subpath in path)
            {
                var segments = new List<PdfPathSegment>();
                foreach (var command in subpath.Commands)
                {
                    switch (command)
                    {
                        case UglyToad.PdfPig.Core.PdfSubpath.Move move:
                            segments.Add(new PdfPointSegment(page.ToTopLeft(move.Location)));
                            break;
                        case UglyToad.PdfPig.Core.PdfSubpath.Line line:
                            segments.Add(new PdfLineSegment(page.ToTopLeft(line.From), page.ToTopLeft(line.To)));
                            break;
                        case UglyToad.PdfPig.Core.PdfSubpath.CubicBezierCurve cubic:
                            segments.Add(new PdfBezierSegment(page.ToTopLeft(cubic.StartPoint), page.ToTopLeft(cubic.FirstControlPoint),
                                page.ToTopLeft(cubic.SecondControlPoint), page.ToTopLeft(cubic.EndPoint)));
                            break;
                        case UglyToad.PdfPig.Core.PdfSubpath.QuadraticBezierCurve quad:
                            PigPoint s = quad.StartPoint, c = quad.ControlPoint, e = quad.EndPoint;
                            segments.Add(new PdfBezierSegment(page.ToTopLeft(s),
                                page.ToTopLeft(new PigPoint(s.X + 2 * (c.X - s.X) / 3, s.Y + 2 * (c.Y - s.Y) / 3)),
                                page.ToTopLeft(new PigPoint(e.X + 2 * (c.X - e.X) / 3, e.Y + 2 * (c.Y - e.Y) / 3)), page.ToTopLeft(e)));
                            break;
                        case UglyToad.PdfPig.Core.PdfSubpath.Close:
                            segments.Add(new PdfPathSegment(PdfPathSegmentType.ClosePath));
                            break;
                    }
                }
                subpaths.Add(new PdfSubpath(segments));
            }
            PaintMode = path.IsFilled && path.IsStroked ? PdfDrawMode.FillAndStroke : path.IsFilled ? PdfDrawMode.Fill : PdfDrawMode.Stroke;
            FillMode = path.FillingRule == FillingRule.EvenOdd ? PdfFillMode.Alternate : PdfFillMode.Winding;
            ClipMode = path.IsClipping ? FillMode : null;
            Brush = new PdfBrushInfo(PdfPage.ColorOf(path.FillColor), page.PatternOf(path.FillColor));
            var dash = path.LineDashPattern;
            Pen = new PdfPenInfo(PdfPage.ColorOf(path.StrokeColor), page.PatternOf(path.StrokeColor), (double)path.LineWidth,
                dash.HasValue && dash.Value.Array.Count > 0 ? new PdfDashPattern(dash.Value.Array.ToArray(), dash.Value.Phase) : new PdfDashPattern(),
                (PdfLineCap)(int)path.LineCapStyle, (PdfLineJoin)(int)path.LineJoinStyle);
            Subpaths = subpaths;
        }

        public IReadOnlyList<PdfSubpath> Subpaths { get; }
        public PdfDrawMode PaintMode { get; }
        public PdfFillMode? FillMode { get; }
        public PdfFillMode? ClipMode { get; }
        public PdfBrushInfo Brush { get; }
        public PdfPenInfo Pen { get; }
        public PdfMatrix TransformationMatrix { get; } = PdfMatrix.Identity;
    }
}
