/*
 * Paints the grip used to drag a separator: a filled pill 19 long and 11 thick, centred on
 * HandleLocation, with two short parallel lines across its middle in the shared lines colour. Rows
 * get a horizontal pill and lines, columns a vertical one. Every method reads
 * HandleLocation.Value, which throws InvalidOperationException when empty, so both separator
 * drawers check HasValue before calling Draw.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IxdeLia.WinForms.Controls.TableSnip
{
    internal class TableSnipSeparatorMoveHandleDrawer
    {
        private readonly TableSnipSeparatorParameters parameters;
        private readonly Color color;
        private readonly Graphics graphics;
        
        /// <summary>
        /// The pill's thickness equals the diameter of its rounded ends, so each end is a full
        /// semicircle.
        /// </summary>
        private const float handleWidth = 11;
        private const float handleLength = 19;
        /// <summary>
        /// The grip lines sit 1.695 on either side of the centre, 3.39 apart, and each is 9.15
        /// long.
        /// </summary>
        private const float handleLineOffset = 1.695f;
        private const float handleLineLength = 9.15f;

        public TableSnipSeparatorMoveHandleDrawer(Graphics graphics, TableSnipSeparatorParameters parameters, Color color)
        {
            this.graphics = graphics;
            this.parameters = parameters;
            this.color = color;
        }
        
        public void Draw()
        {
            if (parameters.IsRow)
            {
                DrawHorizontalHandle(color);
            }
            else
            {
                DrawVerticalHandle(color);
            }
        }

        private void DrawVerticalHandle(Color color)
        {
            var handleLocation = parameters.HandleLocation.Value;

            // Left edge of both 11-wide arc squares: with HandleLocation X 50 it is 44.5.
            var rectCenterX = handleLocation.X - handleWidth / 2;
            
            var rectCenterYUpper = handleLocation.Y - handleLength / 2;
            var rectCenterYLower = handleLocation.Y + handleLength / 2;
            
            // The upper square spans Y-9.5 to Y+1.5 and the lower one Y-1.5 to Y+9.5. They
            // overlap, and the outer ends stay 19 apart.
            var upperRect = new RectangleF(rectCenterX, rectCenterYUpper, handleWidth, handleWidth);
            var lowerRect = new RectangleF(rectCenterX, rectCenterYLower - handleWidth, handleWidth, handleWidth);

            var path = new GraphicsPath();
            // Top half circle from 180 to 360, then bottom half from 0 to 180; the fill joins them
            // with straight sides into a vertical pill.
            path.AddArc(upperRect, 180, 180);
            path.AddArc(lowerRect, 0, 180);

            using (var brush = new SolidBrush(color))
            {
                graphics.FillPath(brush, path);
            }
            
            DrawVerticalHandleLines();
        }
        
        private void DrawVerticalHandleLines()
        {
            var handleLocation = parameters.HandleLocation.Value;
            
            var lineCenterXLeft = handleLocation.X - handleLineOffset;
            var lineCenterXRight = handleLocation.X + handleLineOffset;
            
            var lineStartY = handleLocation.Y - handleLineLength / 2;
            var lineEndY = lineStartY + handleLineLength;

            using (var pen = TableSnipElementCommon.GetLinesPen(parameters))
            {
                graphics.DrawLine(pen, new PointF(lineCenterXLeft, lineStartY), new PointF(lineCenterXLeft, lineEndY));
                graphics.DrawLine(pen, new PointF(lineCenterXRight, lineStartY), new PointF(lineCenterXRight, lineEndY));
            }
        }

        private void DrawHorizontalHandle(Color color)
        {
            var handleLocation = parameters.HandleLocation.Value;

            var rectCenterY = handleLocation.Y - handleWidth / 2;
            
            var rectCenterXLeft = handleLocation.X - handleLength / 2;
            var rectCenterXRight = handleLocation.X + handleLength / 2;
            
            var leftRect = new RectangleF(rectCenterXLeft, rectCenterY, handleWidth, handleWidth);
            // The same layout on its side: squares span X-9.5 to X+1.5 and X-1.5 to X+9.5.
            var rightRect = new RectangleF(rectCenterXRight - handleWidth, rectCenterY, handleWidth, handleWidth);

            var path = new GraphicsPath();
            // Left half circle from 90 to 270, then right half from 270 through 450; the fill
            // connects them into a horizontal pill.
            path.AddArc(leftRect, 90, 180);
            path.AddArc(rightRect, 270, 180);

            using (var brush = new SolidBrush(color))
            {
                graphics.FillPath(brush, path);
            }
            
            DrawHorizontalHandleLines();
        }

        private void DrawHorizontalHandleLines()
        {
            var handleLocation = parameters.HandleLocation.Value;
            
            // With HandleLocation at X 50, Y 20, the lines run from X 45.425 to 54.575 at Y 18.305
            // and 21.695.
            var lineStartX = handleLocation.X - handleLineLength / 2;
            var lineEndX = lineStartX + handleLineLength;
            
            var lineY1 = handleLocation.Y - handleLineOffset;
            var lineY2 = handleLocation.Y + handleLineOffset;

            using (var pen = TableSnipElementCommon.GetLinesPen(parameters))
            {
                graphics.DrawLine(pen, new PointF(lineStartX, lineY1), new PointF(lineEndX, lineY1));
                graphics.DrawLine(pen, new PointF(lineStartX, lineY2), new PointF(lineEndX, lineY2));
            }
        }
    }
}
