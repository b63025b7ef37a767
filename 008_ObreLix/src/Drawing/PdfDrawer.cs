/*
 * Draws tickmarks, grouped tickmarks, lines, rectangles and text onto whichever IGraphic is
 * assigned to Graphics, turning page coordinates into drawing coordinates through the injected
 * ICoordinateConverter. StartSession creates the IntervalTree that every tickmark placement in the
 * session passes through. The box the tree returns is written back onto the tickmark, so later
 * draws start from it. A tickmark's position is computed on its first draw from its target box and
 * its measured text size, which needs Graphics to be set. Page sizes come from the converter,
 * whose Page is set through SetPageOnICoordinateConverter for converters that read it.
 */
using ObreLix.Interfaces;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Shapes;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using IxdeLia.Styles.Common;
using IxdeLia.Wpf.Common.Extensions;

namespace ObreLix.Drawing
{
    public class PdfDrawer : IStatementPageDrawer
    {
        /// <summary>
        /// Pen width for outlines and lines, and also the padding handed to the converter and the
        /// gap between a grouped tickmark's target, line and text.
        /// </summary>
        private const float BORDER_WIDTH = 2.0f;
        private const float DOTTED_BORDER_WIDTH = 3.0f;
        /// <summary>
        /// Alpha 63 is used for Outline and Dotted borders, and alpha 200 for StrongDotted borders.
        /// </summary>
        private const int COLOR_ALPHA_63 = 63;
        private const int COLOR_ALPHA_200 = 200;
        /// <summary>
        /// DrawText fits the text height to 1.3 times the converted box height.
        /// </summary>
        private const float TEXT_SCALE_FACTOR = 1.3f;

       private static readonly AllCommonStylesDictionary commonStyles = new AllCommonStylesDictionary();

        private readonly ICoordinateConverter coordinateConverter;
        /// <summary>
        /// Only StartSession creates this tree, and both tickmark draw methods dereference it, so
        /// StartSession must run before them; a new session starts with a fresh tree.
        /// </summary>
        private IntervalTree intervalTree;

        /// <summary>
        /// Surface for all drawing and text measuring; it must be assigned before any draw call or
        /// tickmark position calculation.
        /// </summary>
        public IGraphic Graphics { get; set; }
        public PdfDrawer(ICoordinateConverter coordinateConverter)
        {
            this.coordinateConverter = coordinateConverter;
        }

        public void StartSession()
        {
            intervalTree = new IntervalTree();
        }

        public void SetPageOnICoordinateConverter(DevExpress.Pdf.PdfPage page)
        {
            coordinateConverter.Page = page;
        }

        /// <summary>
        /// Throws NullReferenceException with the argument name when given null. Position is
        /// computed only when it is missing, with an Outline border, and is kept on the tickmark so
        /// later draws reuse it. When the tickmark is selected, the target and text-box outlines
        /// are drawn after the text.
        /// </summary>
        public void DrawTickmark(StatementTickmark statementTickmark)
        {
            if (statementTickmark == null)
                throw new NullReferenceException(nameof(statementTickmark));

            int pageNumber = statementTickmark.Target.PageNumber;
            if (statementTickmark.Position == null)
            {
                RectangleF textPosition = GetTickmarkPosition(statementTickmark);
                statementTickmark.Position = new StatementBox(pageNumber, textPosition.Left, textPosition.Top, textPosition.Right, textPosition.Bottom, BorderStyle.Outline);
            }

            var (pageWidth, pageHeight) = coordinateConverter.GetPageWidthHeight(pageNumber);

            StatementBox textBox = statementTickmark.Position;

            // The tree is given the box with its page number and page size, and its result
            // replaces LocationBox, so the adjusted place is both drawn now and kept on the
            // tickmark.
            textBox.LocationBox = intervalTree.Insert(textBox.LocationBox, pageNumber, pageWidth, pageHeight);

            DrawText(statementTickmark.Color, statementTickmark.Font, textBox.PageNumber, textBox.LocationBox.Left, textBox.LocationBox.Top, textBox.LocationBox.Right, textBox.LocationBox.Bottom, statementTickmark.Text);
            if (statementTickmark.IsSelected)
            {
                DrawRectangle(statementTickmark.Target);
                DrawRectangle(statementTickmark.Position);
            }
        }

        /// <summary>
        /// Converts the target box for the tickmark angle, then anchors the text at the converted
        /// left edge and vertical centre; a converted box with Top 100 and Height 20 gives an
        /// anchor y of 110.
        /// </summary>
        private RectangleF GetTickmarkPosition(StatementTickmark statementTickmark)
        {
            var convertedCoordinates = (RectangleF)coordinateConverter.ConvertTickmarkCoordinatesWithRotation(
                statementTickmark.Target.LocationBox.Left,
                statementTickmark.Target.LocationBox.Top,
                statementTickmark.Target.LocationBox.Right,
                statementTickmark.Target.LocationBox.Bottom,
                statementTickmark.Target.PageNumber,
                statementTickmark.Angle
            );

            return GetTextRectangle(statementTickmark.Text, statementTickmark.Font, convertedCoordinates.Left, convertedCoordinates.Top + convertedCoordinates.Height / 2);
        }

        private void DrawRectangle(StatementBox statementBox)
        {
            DrawRectangle(statementBox.PageNumber, statementBox.LocationBox.Left, statementBox.LocationBox.Top, statementBox.LocationBox.Right, statementBox.LocationBox.Bottom, statementBox.borderStyle);
        }

        /// <summary>
        /// Lays out a vertical line to the right of the target, with the text to the right of that
        /// line. The line must be computed before the text, because the text position is derived
        /// from it, and an all-zero rectangle counts as not yet computed. Position spans both
        /// parts: its width is the line width plus the text width plus 2, so a line of 1 and text
        /// of 30 give 33, and its height is the line's height.
        /// </summary>
        public void DrawGroupedTickmark(StatementGroupedTickmark statementGroupedTickmark)
        {
            if (statementGroupedTickmark == null)
                throw new NullReferenceException(nameof(statementGroupedTickmark));
            
            if (statementGroupedTickmark.LineCoordinates == default)
                statementGroupedTickmark.LineCoordinates = GetGroupLineCoordinates(statementGroupedTickmark);
            
            if (statementGroupedTickmark.TextPositionBox == default)
                statementGroupedTickmark.TextPositionBox = GetGroupTickmarkTextPosition(statementGroupedTickmark);

            if (statementGroupedTickmark.Position == null)
                statementGroupedTickmark.Position = new StatementBox(statementGroupedTickmark.Target.PageNumber, new RectangleF(
                    statementGroupedTickmark.LineCoordinates.X,
                    statementGroupedTickmark.LineCoordinates.Y,
                    (float)(statementGroupedTickmark.LineCoordinates.Width + statementGroupedTickmark.TextPositionBox.Width + 2),
                    statementGroupedTickmark.LineCoordinates.Height), BorderStyle.Outline);

            int pageNumber = statementGroupedTickmark.Position.PageNumber;

            var (pageWidth, pageHeight) = coordinateConverter.GetPageWidthHeight(pageNumber);
            RectangleF position = intervalTree.Insert(statementGroupedTickmark.Position.LocationBox, pageNumber, pageWidth, pageHeight);

            // If the tree moved the box, LocationBox must be assigned first, because once Position
            // exists GetGroupLineCoordinates starts the line at Position's X and Y; the text is
            // then rebuilt from the new line.
            if (statementGroupedTickmark.Position.LocationBox != position)
            {
                statementGroupedTickmark.Position.LocationBox = position;
                statementGroupedTickmark.LineCoordinates = GetGroupLineCoordinates(statementGroupedTickmark);
                statementGroupedTickmark.TextPositionBox = GetGroupTickmarkTextPosition(statementGroupedTickmark);
            }

            DrawVerticalLine(statementGroupedTickmark.Color, 2, statementGroupedTickmark.Position.PageNumber, statementGroupedTickmark.LineCoordinates.Left, statementGroupedTickmark.LineCoordinates.Top, statementGroupedTickmark.LineCoordinates.Right, statementGroupedTickmark.LineCoordinates.Bottom);

            DrawText(statementGroupedTickmark.Color, statementGroupedTickmark.Font, statementGroupedTickmark.Position.PageNumber, statementGroupedTickmark.TextPositionBox.Left, statementGroupedTickmark.TextPositionBox.Top, statementGroupedTickmark.TextPositionBox.Right, statementGroupedTickmark.TextPositionBox.Bottom, statementGroupedTickmark.Text);

            if (statementGroupedTickmark.IsSelected)
            {
                DrawRectangle(statementGroupedTickmark.Target);
                DrawRectangle(statementGroupedTickmark.Position);
            }
        }

        private void DrawVerticalLine(Color colorBrush, float lineHeight, int pageNumber, float x1, float y1, float x2, float y2)
        {
            var rect = coordinateConverter.ConvertRectangleCoordinatesWithRotation(x1, y1, x2, y2, pageNumber, BORDER_WIDTH);
            DrawLine(rect, colorBrush, lineHeight);
        }

        public void DrawUnderline(Color colorBrush, float lineHeight, int pageNumber, float x1, float y1, float x2, float y2, int angle)
        {
            var rect = (coordinateConverter as IRotatedPageCoordinateConverter).CreateLineCoordinates(x1, y1, x2, y2, pageNumber, BORDER_WIDTH, angle);
            DrawLine(rect, colorBrush, lineHeight);
        }

        /// <summary>
        /// Collapses the converted rectangle along its shorter side so the pen runs corner to
        /// corner almost straight. A 3×40 rectangle becomes 1×40 and draws from (L,T) to
        /// (L+1,T+40); a 40×3 one becomes 40×1 and gives a near-horizontal line.
        /// </summary>
        private void DrawLine(Rectangle rect, Color colorBrush, float lineHeight)
        {
            //Make the thinnest line possible
            if (rect.Width < rect.Height)
                rect.Width = 1;
            else
                rect.Height = 1;


            using (var pen = new Pen(colorBrush) { Width = lineHeight })
            {
                Graphics.DrawLine(pen, rect.Left, rect.Top, rect.Right, rect.Bottom);
            }
        }

        /// <summary>
        /// Dotted and StrongDotted differ only in alpha; any style other than the three listed
        /// throws ArgumentException.
        /// </summary>
        public void DrawRectangle(int pageNumber, float x1, float y1, float x2, float y2, BorderStyle borderStyle)
        {
            switch (borderStyle)
            {
                case BorderStyle.Dotted:
                    DrawDottedRectangle(pageNumber, x1, y1, x2, y2, COLOR_ALPHA_63);
                    break;
                case BorderStyle.StrongDotted:
                    DrawDottedRectangle(pageNumber, x1, y1, x2, y2, COLOR_ALPHA_200);
                    break;
                case BorderStyle.Outline:
                    DrawOutlineRectangle(pageNumber, x1, y1, x2, y2);
                    break;
                default:
                    throw new ArgumentException($"Unsupported {nameof(borderStyle)}: {borderStyle}", nameof(borderStyle));
            }
        }


        /// <summary>
        /// The fill is painted before the outline so the border stays visible on top; both use the
        /// same rectangle padded by BORDER_WIDTH.
        /// </summary>
        public void DrawSelectionRectangle(int pageNumber, float x1, float y1, float x2, float y2, Color penColor, Color fillColor)
        {
            using (var pen = new Pen(penColor, BORDER_WIDTH))
            {
                Rectangle rect = coordinateConverter.ConvertRectangleCoordinatesWithRotation(x1, y1, x2, y2, pageNumber, BORDER_WIDTH);
                using (Brush fColor = new SolidBrush(fillColor))
                {
                    this.Graphics.FillRectangle(fColor, rect);
                }
                Graphics.DrawRectangle(pen, rect);
            }
        }

        public void FillRectangle(Color color, int pageNumber, double x1, double y1, double x2, double y2)
        {
            Rectangle rect = coordinateConverter.ConvertRectangleCoordinatesWithRotation(x1, y1, x2, y2, pageNumber, BORDER_WIDTH);

            using (Brush fillColor = new SolidBrush(color))
            {
                this.Graphics.FillRectangle(fillColor, rect);
            }
        }

        /// <summary>
        /// Measures the text at the given font, scales the font so the text height matches 1.3
        /// times the converted box height, and draws from the box's top-left corner.
        /// </summary>
        public void DrawText(Color color, Font font, int pageNumber, double x1, double y1, double x2, double y2, string text)
        {
            var rect = coordinateConverter.ConvertRectangleCoordinatesWithRotation(x1, y1, x2, y2, pageNumber, BORDER_WIDTH);
            var rectHeight = rect.Height;
            SizeF stringSize = Graphics.MeasureString(text, font);
            var fittedFont = FitFontSize(stringSize, font, rectHeight * TEXT_SCALE_FACTOR);
            Graphics.DrawString(text, fittedFont, new SolidBrush(color), rect.Left, rect.Top);
        }
        
        /// <summary>
        /// The converter decides the rectangle's size and its placement around (x, y) from the
        /// measured string size.
        /// </summary>
        private RectangleF GetTextRectangle(string text, Font font, double x, double y)
        {
            SizeF stringSize = Graphics.MeasureString(text, font);
            return coordinateConverter.StringSizeToRectangleF(stringSize,(float)x, (float)y);
        }

        private void DrawOutlineRectangle(int pageNumber, float x1, float y1, float x2, float y2)
        {
            using (var pen = new Pen(commonStyles.BorderTickmarkColor.ToDrawingColor(COLOR_ALPHA_63), BORDER_WIDTH))
            {
                Rectangle rect = coordinateConverter.ConvertRectangleCoordinatesWithRotation(x1, y1, x2, y2, pageNumber, BORDER_WIDTH);
                pen.Width = BORDER_WIDTH;
                pen.DashStyle = DashStyle.Solid;
                Graphics.DrawRectangle(pen, rect);
            }
        }
        
        /// <summary>
        /// Both pen width and converter padding are 3 here, compared with 2 for solid outlines.
        /// </summary>
        private void DrawDottedRectangle(int pageNumber, float x1, float y1, float x2, float y2, int alpha)
        {
            using (var pen = new Pen(commonStyles.BorderTickmarkColor.ToDrawingColor(alpha), DOTTED_BORDER_WIDTH))
            {
                Rectangle rect = coordinateConverter.ConvertRectangleCoordinatesWithRotation(x1, y1, x2, y2, pageNumber, DOTTED_BORDER_WIDTH);
                pen.Width = DOTTED_BORDER_WIDTH;
                pen.DashStyle = DashStyle.Dot;
                Graphics.DrawRectangle(pen, rect);
            }
        }

        /// <summary>
        /// Scales the font size by desiredHeight divided by the measured height: a measured height
        /// of 20 and a desired height of 13 (box height 10 × 1.3) turn size 12 into 7.8. If either
        /// height is below 2, a copy at the original size is returned instead.
        /// </summary>
        private static Font FitFontSize(SizeF stringSize, Font font, float desiredHeight)
        {
            if (stringSize.Height < 2 || desiredHeight < 2)
                return new Font(font.Name, font.Size, font.Style);

            var fitFontSize = font.Size * (desiredHeight / stringSize.Height);

            return new Font(font.Name, fitFontSize, font.Style);
        }

        /// <summary>
        /// Places the text 2 units right of the line and centres it vertically on the line; a line
        /// from Top 100 to Bottom 140 gives y 120.
        /// </summary>
        private RectangleF GetGroupTickmarkTextPosition(StatementGroupedTickmark statementGroupedTickmark)
        {
            double textPosX = statementGroupedTickmark.LineCoordinates.Right + BORDER_WIDTH;
            double textPosY = statementGroupedTickmark.LineCoordinates.Bottom - (statementGroupedTickmark.LineCoordinates.Bottom - statementGroupedTickmark.LineCoordinates.Top) / 2;
            return GetTextRectangle(statementGroupedTickmark.Text, statementGroupedTickmark.Font, textPosX, textPosY);
        }

        /// <summary>
        /// Before a Position exists, the line sits 2 units right of the target; afterwards it
        /// starts at Position's top-left. In both cases it is 1 wide and as tall as the target.
        /// </summary>
        private RectangleF GetGroupLineCoordinates(StatementGroupedTickmark statementGroupedTickmark)
        {
            if (statementGroupedTickmark.Position != null)
                return new RectangleF(statementGroupedTickmark.Position.LocationBox.X, statementGroupedTickmark.Position.LocationBox.Y, 1, statementGroupedTickmark.Target.LocationBox.Height);

            return new RectangleF(statementGroupedTickmark.Target.LocationBox.Right + BORDER_WIDTH, statementGroupedTickmark.Target.LocationBox.Y, 1, statementGroupedTickmark.Target.LocationBox.Height);
        }

    }
}
