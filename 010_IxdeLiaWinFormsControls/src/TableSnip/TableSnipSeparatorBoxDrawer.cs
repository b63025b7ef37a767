/*
 * Fills a small box that has one straight edge and two rounded corners, then optionally marks it
 * with a minus or plus sign or a centred caption. IsRow and IsNewSeparator in the shared
 * parameters decide which side of the caller's rectangle stays straight. Each shape method builds
 * a path from that straight base edge and two 90-degree corner arcs. Filling treats the path as
 * closed, and GraphicsPath joins consecutive segments with straight lines, which supplies the
 * remaining sides.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IxdeLia.WinForms.Controls.TableSnip
{
    internal class TableSnipSeparatorBoxDrawer
    {
        private readonly Graphics graphics;
        private readonly TableSnipSeparatorParameters parameters;
        private readonly Color color;
        private readonly RectangleF rectangle;
        
        private const int boxCornerRadius = 4;
        /// <summary>
        /// Corner arcs are drawn inside 8-by-8 squares set into the two rounded corners.
        /// </summary>
        private const int boxCornerDiameter = 2 * boxCornerRadius;
        private const float signSize = 9;
        private const int headerSeparatorFontSizePx = 12;
        
        public TableSnipSeparatorBoxDrawer(Graphics graphics, TableSnipSeparatorParameters parameters, Color color, RectangleF rectangle)
        {
            this.graphics = graphics;
            this.parameters = parameters;
            this.color = color;
            this.rectangle = rectangle;
        }

        public void DrawBoxWithSign()
        {
            DrawBox();
            
            DrawSign();
        }

        /// <summary>
        /// Rows use a box straight on the left for new separators and straight on the right for
        /// existing ones. Columns use a box straight on top for new separators and straight at the
        /// bottom for existing ones.
        /// </summary>
        public void DrawBox()
        {
            if (parameters.IsRow)
            {
                if (parameters.IsNewSeparator)
                {
                    DrawLeftBox();
                }
                else
                {
                    DrawRightBox();
                }
            }
            else
            {
                if (parameters.IsNewSeparator)
                {
                    DrawTopBox();
                }
                else
                {
                    DrawBottomBox();
                }
            }
        }

        public void DrawBoxWithText(string text)
        {
            DrawBox();
            DrawText(text);
        }

        /// <summary>
        /// Angles follow GDI+, clockwise from the positive x axis with y pointing down. The first
        /// arc starts at rotationAngle and the second at 90 more; for 270, the first runs from the
        /// top of its square to its right side, and the next runs from 0 to 90.
        /// </summary>
        private void DrawBox(RectangleF cornerRectangle1, RectangleF cornerRectangle2, PointF baseStart, PointF baseEnd, int rotationAngle)
        {
            var path = new GraphicsPath();
            path.AddLine(baseStart, baseEnd);
            path.AddArc(cornerRectangle1, rotationAngle, 90);
            path.AddArc(cornerRectangle2, rotationAngle + 90, 90);

            using (var brush = new SolidBrush(color))
            {
                graphics.FillPath(brush, path);
            }
        }

        private void DrawBottomBox()
        {
            var boxTopLeft = new PointF(rectangle.Left, rectangle.Bottom);
            var boxTopRight = new PointF(rectangle.Right, rectangle.Bottom);
            
            var bottomLeftRect = new RectangleF(rectangle.Left, rectangle.Top, boxCornerDiameter, boxCornerDiameter);
            var bottomRightRect = new RectangleF(rectangle.Right - boxCornerDiameter, rectangle.Top, boxCornerDiameter, boxCornerDiameter);

            // Rounds the two top corners: the straight bottom edge runs right to left, then climbs
            // through the top-left arc (180 to 270) and the top-right arc (270 to 360).
            DrawBox(bottomLeftRect, bottomRightRect, boxTopRight, boxTopLeft, 180);
        }

        private void DrawTopBox()
        {
            var boxTopLeft = new PointF(rectangle.Left, rectangle.Top);
            var boxTopRight = new PointF(rectangle.Right, rectangle.Top);
            
            var upperLeftRect = new RectangleF(rectangle.Left, rectangle.Bottom - boxCornerDiameter, boxCornerDiameter, boxCornerDiameter);
            var upperRightRect = new RectangleF(rectangle.Right - boxCornerDiameter, rectangle.Bottom - boxCornerDiameter, boxCornerDiameter, boxCornerDiameter);
            
            // Rounds the two bottom corners after the straight top edge: bottom-right from 0 to
            // 90, then bottom-left from 90 to 180.
            DrawBox(upperRightRect, upperLeftRect, boxTopLeft, boxTopRight, 0);
        }
        
        private void DrawLeftBox()
        {
            var boxTopLeft = new PointF(rectangle.Left, rectangle.Top);
            var boxTopRight = new PointF(rectangle.Left, rectangle.Bottom);
            
            var leftUpperRect = new RectangleF(rectangle.Right - boxCornerDiameter, rectangle.Top, boxCornerDiameter, boxCornerDiameter);
            var leftLowerRect = new RectangleF(rectangle.Right - boxCornerDiameter, rectangle.Bottom - boxCornerDiameter, boxCornerDiameter, boxCornerDiameter);
            
            // Straight left edge, drawn bottom to top, then the top-right and bottom-right corners
            // are rounded.
            DrawBox(leftUpperRect, leftLowerRect, boxTopRight, boxTopLeft, 270);
        }

        public void DrawRightBox()
        {
            var boxTopLeft = new PointF(rectangle.Right, rectangle.Top);
            var boxTopRight = new PointF(rectangle.Right, rectangle.Bottom);
            
            var leftUpperRect = new RectangleF(rectangle.Left, rectangle.Top, boxCornerDiameter, boxCornerDiameter);
            var leftLowerRect = new RectangleF(rectangle.Left, rectangle.Bottom - boxCornerDiameter, boxCornerDiameter, boxCornerDiameter);
            
            // Straight right edge, drawn top to bottom, then the bottom-left and top-left corners
            // are rounded.
            DrawBox(leftLowerRect, leftUpperRect, boxTopLeft, boxTopRight, 90);
        }
        
        private void DrawSign()
        {
            using (var p = TableSnipElementCommon.GetLinesPen(parameters))
            {
                // Centres a 9-unit stroke. For a 17-wide rectangle at X 0.5 the centre is 9, so
                // the stroke runs from 4.5 to 13.5.
                float signStartX = rectangle.Left + rectangle.Width / 2 - signSize / 2;
                float signEndX = signStartX + signSize;
            
                float lineY = rectangle.Top + rectangle.Height / 2;
                graphics.DrawLine(p, new PointF(signStartX, lineY), new PointF(signEndX, lineY));

                // Only new separators get the vertical stroke, which turns the minus into a plus.
                if (parameters.IsNewSeparator)
                {
                    var signStartY = rectangle.Top + rectangle.Height / 2 - signSize / 2;
                    var signEndY = signStartY + signSize;

                    float lineX = rectangle.Left + rectangle.Width / 2;
                    graphics.DrawLine(p, new PointF(lineX, signStartY), new PointF(lineX, signEndY));
                }
            }
        }
        
        private void DrawText(string text)
        {
            // Size is fixed in pixels. The text uses the plain lines colour, not the pressed
            // variant, and is centred both ways inside the rectangle, so it needs a box as wide as
            // the header drawer's hovered 102.
            using (var font = new Font("Segoe UI Semibold", headerSeparatorFontSizePx, GraphicsUnit.Pixel))
            {
                using (var brush = new SolidBrush(TableSnipElementCommon.LinesColor))
                {
                    using (var centerFormat = new StringFormat
                    {
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center
                    })
                    {
                        graphics.DrawString(text, font, brush, rectangle, centerFormat);
                    }
                }
            }
        }
    }
}
