/*
 * Removes text from chosen rectangular areas of PDF pages by rebuilding each page's content and
 * painting black boxes over the areas. It can also re-save a PDF that was opened with a password.
 * RedactPdf hands each requested page to RedactAreaOnPage. That method reads every object off the
 * page, clears the canvas and redraws paths, images and text through the private helpers, leaving
 * out text characters whose bounds touch an area. The helpers copy the clip region, brush, pen,
 * path geometry and text settings onto the canvas. Each object is drawn inside a
 * SaveState/RestoreState pair so its settings do not leak into the next.
 */
using BitMiracle.Docotic.Pdf;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;

namespace QualeZo.BitMiracle
{
    public static class BitMiracleEditing
    {

        /// <summary>
        /// Page keys are used directly as indexes into pdf.Pages. Without a stream, the result is
        /// written back over filePath. With a stream, the result goes only to that stream and the
        /// file on disk is left unchanged.
        /// </summary>
        public static void RedactPdf(string filePath, Dictionary<int,List<RectangleF>> areasByPage, Stream stream = null)
        {
            using (var outStream = new MemoryStream())
            {
                using (var pdf = new PdfDocument(filePath))
                {
                    foreach (var keyVal in areasByPage)
                    {
                        RedactAreaOnPage(pdf, keyVal.Key, keyVal.Value);
                    }
                    if (stream == null)
                        pdf.Save(outStream);
                    else
                        pdf.Save(stream);
                }
                // The source document is disposed before this point, so the file opened for
                // reading is released before the save back to filePath. The buffered copy in
                // outStream is reopened to do that save.
                if (stream == null)
                    using (var pdf = new PdfDocument(outStream))
                    {
                        pdf.Save(filePath);
                    }
            }
        }

        /// <summary>
        /// Opens filePath with the given password and saves it unchanged to outputFilePath with
        /// default save options.
        /// </summary>
        public static void CopyPdf(string filePath, string outputFilePath, string password)
        {
          
            var configurationOptions = PdfConfigurationOptions.Create();
            configurationOptions.XObjectCache.Enabled = true;
           
            // A null password becomes an empty string, so the standard decryption handler always
            // receives a string. An empty user password is what PDFs protected only by an owner
            // password open with.
            if (password == null)
                password = string.Empty;
            var decryptionHandler = new PdfStandardDecryptionHandler(password);
            using (var sourcePdf = new PdfDocument(filePath, decryptionHandler, configurationOptions))
            {

                sourcePdf.Save(outputFilePath, new PdfSaveOptions());
            }
        }

        /// <summary>
        /// Rebuilds the page in place: objects are redrawn in the order GetObjects returns them,
        /// text is filtered per character, and each area is then filled black on top. Paths and
        /// images inside an area are redrawn unchanged and are only covered by the black fill.
        /// Objects of any type other than path, image or text are not redrawn.
        /// </summary>
        public static void RedactAreaOnPage(PdfDocument pdf, int pageNumber, List<RectangleF> areasToRedact)
        {
            var page = pdf.Pages[pageNumber];
            // Objects must be read before the canvas is cleared two lines below, because clearing
            // first would leave nothing to redraw.
            var objects = page.GetObjects();
            var canvas = page.Canvas;
            canvas.Clear();
            foreach (var pageObject in objects)
            {
                // Each object gets its own saved state, so its clip, transform, brush and pen are
                // undone before the next object is drawn.
                canvas.SaveState();
                setClipRegion(canvas, pageObject.ClipRegion);
                if (pageObject.Type == PdfPageObjectType.Path)
                {
                    var path = (PdfPath)pageObject;

                    canvas.Transform(path.TransformationMatrix);

                    // Brush and pen are copied only for the paint operations the path actually
                    // uses.
                    if (path.PaintMode == PdfDrawMode.Fill || path.PaintMode == PdfDrawMode.FillAndStroke)
                        setBrush(canvas.Brush, path.Brush);

                    if (path.PaintMode == PdfDrawMode.Stroke || path.PaintMode == PdfDrawMode.FillAndStroke)
                        setPen(canvas.Pen, path.Pen);

                    appendPath(canvas, path);
                    drawPath(canvas, path);
                }
                else if (pageObject.Type == PdfPageObjectType.Image)
                {
                    var image = (PdfPaintedImage)pageObject;

                    canvas.TranslateTransform(image.Position.X, image.Position.Y);
                    canvas.Transform(image.TransformationMatrix);

                    setBrush(canvas.Brush, image.Brush);
                    canvas.DrawImage(image.Image, 0, 0, 0);
                }
                else if (pageObject.Type == PdfPageObjectType.Text)
                {
                    var text = (PdfTextData)pageObject;
                    // Example: with one area and a five-character run whose third and fourth
                    // characters overlap it, the first, second and fifth characters are drawn
                    // singly, each at its own position. Runs touching no area are redrawn whole.
                    if (areasToRedact.Any(area => text.Bounds.IntersectsWith(area)))
                    {
                        foreach (var c in text.GetCharacters().Where(c => areasToRedact.All(area => !c.Bounds.IntersectsWith(area))))
                        {
                            // State is saved per character because drawText applies a translation
                            // and a transform, which would otherwise accumulate from one character
                            // to the next.
                            canvas.SaveState();
                            drawText(canvas, c);
                            canvas.RestoreState();
                        }
                    }
                    else
                        drawText(canvas, text);
                }

                canvas.RestoreState();
            }
            // Black boxes are painted after all objects so they lie on top of the redrawn content.
            // Each box runs through the Left, Top, Right and Bottom edges of the RectangleF, taken
            // in the canvas's coordinate space.
            foreach (var area in areasToRedact)
            {
                canvas.SaveState();
                canvas.Brush.Color = new PdfRgbColor(0, 0, 0);
                canvas.ResetPath();
                canvas.CurrentPosition = new PdfPoint(area.Left, area.Top);
                canvas.AppendLineTo(area.Right, area.Top);
                canvas.AppendLineTo(area.Right, area.Bottom);
                canvas.AppendLineTo(area.Left, area.Bottom);
                canvas.AppendLineTo(area.Left, area.Top);
                canvas.FillPath(PdfFillMode.Winding);
                canvas.RestoreState();
            }
        }

        /// <summary>
        /// Rebuilds an object's clip by intersecting each of its clip paths, with each path placed
        /// using its own transformation matrix rather than the current one. An empty clip region
        /// leaves the canvas unclipped.
        /// </summary>
        private static void setClipRegion(PdfCanvas canvas, PdfClipRegion clipRegion)
        {
            if (clipRegion.IntersectedPaths.Count == 0)
                return;

            // The current matrix is saved so the finally block can restore it, even if appending
            // or clipping throws.
            var matrix = canvas.TransformationMatrix;
            try
            {
                foreach (var path in clipRegion.IntersectedPaths)
                {
                    canvas.ResetTransform();
                    canvas.Transform(path.TransformationMatrix);

                    appendPath(canvas, path);
                    canvas.SetClip(path.ClipMode.Value);
                }
            }
            finally
            {
                canvas.ResetTransform();
                canvas.Transform(matrix);
            }
        }

        /// <summary>
        /// A null color or pattern leaves the canvas value from the earlier state in place; opacity
        /// is always copied.
        /// </summary>
        private static void setBrush(PdfBrush dst, PdfBrushInfo src)
        {
            PdfColor color = src.Color;
            if (color != null)
                dst.Color = color;

            dst.Opacity = src.Opacity;

            PdfPattern pattern = src.Pattern;
            if (pattern != null)
                dst.Pattern = pattern;
        }

        /// <summary>
        /// Color and pattern are copied only when present, while dash, cap, join, miter limit,
        /// opacity and width are always copied.
        /// </summary>
        private static void setPen(PdfPen dst, PdfPenInfo src)
        {
            PdfColor color = src.Color;
            if (color != null)
                dst.Color = color;

            PdfPattern pattern = src.Pattern;
            if (pattern != null)
                dst.Pattern = pattern;

            dst.DashPattern = src.DashPattern;
            dst.EndCap = src.EndCap;
            dst.LineJoin = src.LineJoin;
            dst.MiterLimit = src.MiterLimit;
            dst.Opacity = src.Opacity;
            dst.Width = src.Width;
        }

        /// <summary>
        /// Each line and curve segment first moves the current position to its own start, so
        /// segments do not depend on where the previous one ended. Segment types not listed in the
        /// switch are skipped.
        /// </summary>
        private static void appendPath(PdfCanvas target, PdfPath path)
        {
            foreach (var subpath in path.Subpaths)
            {
                foreach (var segment in subpath.Segments)
                {
                    switch (segment.Type)
                    {
                        case PdfPathSegmentType.Point:
                            {
                                target.CurrentPosition = ((PdfPointSegment)segment).Value;
                                break;
                            }
                        case PdfPathSegmentType.Line:
                            {
                                var line = (PdfLineSegment)segment;
                                target.CurrentPosition = line.Start;
                                target.AppendLineTo(line.End);
                                break;
                            }
                        case PdfPathSegmentType.Bezier:
                            {
                                var bezier = (PdfBezierSegment)segment;
                                target.CurrentPosition = bezier.Start;
                                target.AppendCurveTo(bezier.FirstControl, bezier.SecondControl, bezier.End);
                                break;
                            }
                        case PdfPathSegmentType.Rectangle:
                            {
                                target.AppendRectangle(((PdfRectangleSegment)segment).Bounds);
                                break;
                            }
                        case PdfPathSegmentType.ClosePath:
                            {
                                target.ClosePath();
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Any other paint mode discards the appended geometry without painting it, so it does not
        /// carry over into the next path.
        /// </summary>
        private static void drawPath(PdfCanvas target, PdfPath path)
        {
            switch (path.PaintMode)
            {
                case PdfDrawMode.Fill:
                    target.FillPath(path.FillMode.Value);
                    break;
                case PdfDrawMode.FillAndStroke:
                    target.FillAndStrokePath(path.FillMode.Value);
                    break;
                case PdfDrawMode.Stroke:
                    target.StrokePath();
                    break;
                default:
                    target.ResetPath();
                    break;
            }
        }

        /// <summary>
        /// The text position is zeroed and the run's position is applied as a translation followed
        /// by its matrix, the same way images are placed. Drawing character codes rather than
        /// Unicode text keeps the original font's code-to-glyph mapping.
        /// </summary>
        private static void drawText(PdfCanvas target, PdfTextData td)
        {
            target.TextRenderingMode = td.RenderingMode;

            setBrush(target.Brush, td.Brush);
            setPen(target.Pen, td.Pen);

            target.TextPosition = PdfPoint.Empty;

            //we need to draw text with the same properties as the original.
            target.FontSize = td.FontSize;
            target.Font = td.Font;
            target.CharacterSpacing = td.CharacterSpacing;
            target.WordSpacing = td.WordSpacing;
            target.TextHorizontalScaling = td.HorizontalScaling;
            target.TranslateTransform(td.Position.X, td.Position.Y);
            target.Transform(td.TransformationMatrix);

            target.DrawString(td.GetCharacterCodes());
        }


    }
    
}
