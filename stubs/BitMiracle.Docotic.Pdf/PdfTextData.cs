// Stand-in for BitMiracle.Docotic.Pdf.PdfTextData, PdfPaintedImage, PdfCharacterCode and
// PdfTextRenderingMode of the BitMiracle.Docotic.Pdf package (not served). Built from the letters
// and images PdfPig 0.1.16 reads, in the top-left page space PdfCanvas draws in.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using UglyToad.PdfPig.Content;

namespace BitMiracle.Docotic.Pdf
{
    public enum PdfTextRenderingMode
    {
        Fill,
        Stroke,
        FillAndStroke,
        NeitherFillNorStroke,
        FillAndClip,
        StrokeAndClip,
        FillStrokeAndClip,
        AddToClip,
    }

    /// <summary>
    /// The bytes of one character in its font's encoding, with its distance along the baseline
    /// from the start of the text it belongs to.
    /// </summary>
    public struct PdfCharacterCode
    {
        internal PdfCharacterCode(byte[] bytes, double offset)
        {
            Bytes = bytes;
            Offset = offset;
        }

        internal byte[] Bytes { get; }
        internal double Offset { get; }
    }

    /// <summary>
    /// A run of letters on one baseline. Position is the start of the baseline; the matrix turns the
    /// text along its baseline. Spacing and scaling are carried by each character's own position.
    /// </summary>
    public sealed class PdfTextData : PdfPageObject
    {
        private readonly PdfPage page;
        private readonly List<Letter> letters;
        private readonly (double X, double Y) direction;
        private PdfFont font;

        internal PdfTextData(PdfPage page, List<Letter> letters) : base(PdfPageObjectType.Text)
        {
            this.page = page;
            this.letters = letters;
            Letter first = letters[0];
            direction = PdfPage.Direction(first);
            Bounds = page.ToTopLeft(letters.SelectMany(l => new[] { l.GlyphRectangle.BottomLeft, l.GlyphRectangle.BottomRight, l.GlyphRectangle.TopLeft, l.GlyphRectangle.TopRight }));
            Position = page.ToTopLeft(first.StartBaseLine);
            TransformationMatrix = new PdfMatrix(direction.X, -direction.Y, direction.Y, direction.X, 0, 0);
            RenderingMode = (PdfTextRenderingMode)(int)first.RenderingMode;
            Brush = new PdfBrushInfo(PdfPage.ColorOf(first.FillColor ?? first.Color), page.PatternOf(first.FillColor ?? first.Color));
            Pen = new PdfPenInfo(PdfPage.ColorOf(first.StrokeColor ?? first.Color), page.PatternOf(first.StrokeColor ?? first.Color), 1, new PdfDashPattern(), PdfLineCap.ButtCap, PdfLineJoin.Miter);
            FontSize = first.PointSize;
        }

        public RectangleF Bounds { get; }
        public PdfTextRenderingMode RenderingMode { get; }
        public PdfBrushInfo Brush { get; }
        public PdfPenInfo Pen { get; }
        public double FontSize { get; }
        public PdfFont Font => font ??= page.FontFor(letters[0]);
        public double CharacterSpacing => 0;
        public double WordSpacing => 0;
        public double HorizontalScaling => 100;
        public PdfPoint Position { get; }
        public PdfMatrix TransformationMatrix { get; }

        public IEnumerable<PdfTextData> GetCharacters()
        {
            return letters.Select(l => new PdfTextData(page, new List<Letter> { l })).ToList();
        }

        public PdfCharacterCode[] GetCharacterCodes()
        {
            Letter first = letters[0];
            return letters
                .Select(l => new PdfCharacterCode(Font.Encode(l),
                    (l.StartBaseLine.X - first.StartBaseLine.X) * direction.X + (l.StartBaseLine.Y - first.StartBaseLine.Y) * direction.Y))
                .Where(c => c.Bytes.Length > 0)
                .ToArray();
        }
    }

    /// <summary>
    /// An image as painted on a page. DrawImage at (0, 0) fills the unit square with the image's
    /// top-left corner at the origin; TransformationMatrix stretches that square to the painted size
    /// and Position is the painted top-left corner.
    /// </summary>
    public sealed class PdfPaintedImage : PdfPageObject
    {
        internal PdfPaintedImage(PdfPage page, PdfImage image, IPdfImage read) : base(PdfPageObjectType.Image)
        {
            Image = image;
            var b = read.Bounds;
            Bounds = page.ToTopLeft(new[] { b.BottomLeft, b.BottomRight, b.TopLeft, b.TopRight });
            Position = page.ToTopLeft(b.TopLeft);
            double ax = b.BottomRight.X - b.BottomLeft.X, ay = b.BottomRight.Y - b.BottomLeft.Y;
            double cx = b.TopLeft.X - b.BottomLeft.X, cy = b.TopLeft.Y - b.BottomLeft.Y;
            TransformationMatrix = new PdfMatrix(ax, -ay, -cx, cy, 0, 0);
            Brush = new PdfBrushInfo(null, null);
        }

        public PdfImage Image { get; }
        public RectangleF Bounds { get; }
        public PdfPoint Position { get; }
        public PdfMatrix TransformationMatrix { get; }
        public PdfBrushInfo Brush { get; }
    }
}
