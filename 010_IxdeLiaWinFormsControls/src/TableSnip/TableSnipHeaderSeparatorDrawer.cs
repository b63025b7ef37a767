/*
 * Paints a table header separator: a solid line and, for editable snips, a grip and a box at the
 * line's right end. The box widens to show a remove-header caption while hovered. The constructor
 * forces IsRow on, so the box and grip drawers take the horizontal branch. Draw first shortens
 * LineEnd to make room for the box, then paints with high-quality smoothing and restores the
 * caller's previous mode; LineEnd and IsRow stay changed in the caller's object.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using IxdeLia.WinForms.Controls.Properties;

namespace IxdeLia.WinForms.Controls.TableSnip
{
    public class TableSnipHeaderSeparatorDrawer
    {
        private readonly Graphics graphics;
        private readonly TableSnipSeparatorParameters parameters;
        private static readonly Color headerColor = Color.FromArgb(0xFF, 255, 71, 71);

        private const float headerBoxWidth = 11;
        private const float headerBoxHeight = 17;
        private const float hoveredHeaderBoxWidth = 102;
    
        public TableSnipHeaderSeparatorDrawer(Graphics graphics, TableSnipSeparatorParameters parameters)
        {
            this.graphics = graphics;
            this.parameters = parameters;
            // Written into the shared object, so TableSnipSeparatorBoxDrawer and
            // TableSnipSeparatorMoveHandleDrawer both branch as for a row.
            parameters.IsRow = true;
        }

        public void Draw()
        {
            if (parameters.IsEditableSnip)
            {
                AdjustLineForBox();
            }

            var previousSmoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            DrawSeparator();
            graphics.SmoothingMode = previousSmoothingMode;
        }

        void AdjustLineForBox() 
        {
            var previewWidth = parameters.IsCursorHovering ? hoveredHeaderBoxWidth : headerBoxWidth;
            
            // LineEnd.X 200 becomes 189, or 98 while hovered. Max stops the end from passing the
            // start: with LineStart.X 10 and LineEnd.X 50 while hovered, the end is 10 instead of
            // -52.
            var lineEndX = Math.Max(parameters.LineEnd.X - previewWidth, parameters.LineStart.X);
            parameters.LineEnd = new PointF(lineEndX, parameters.LineEnd.Y);
        }

        private void DrawSeparator()
        {
            DrawLine();
            
            if (!parameters.IsEditableSnip)
            {
                return;
            }

            DrawMoveHandle();
            DrawBox();
        }

        private void DrawLine()
        {
            using (var pen = new Pen(headerColor))
            {
                graphics.DrawLine(pen, parameters.LineStart.X, parameters.LineStart.Y, parameters.LineEnd.X, parameters.LineEnd.Y);
            }
        }

        private void DrawMoveHandle()
        {
            if (parameters.HandleLocation.HasValue)
            {
                new TableSnipSeparatorMoveHandleDrawer(graphics, parameters, headerColor).Draw();
            }
        }

        private void DrawBox()
        {
            // Must follow AdjustLineForBox, because the box starts at the already shortened line
            // end.
            var boxRectangle = GetBoxLocationForHeader();
            var boxDrawer = new TableSnipSeparatorBoxDrawer(graphics, parameters, headerColor, boxRectangle);
            
            if (parameters.IsCursorHovering)
            {
                boxDrawer.DrawBoxWithText(Resources.TableSnip_RemoveHeader);
            }
            else
            {
                boxDrawer.DrawBox();
            }
        }
        
        RectangleF GetBoxLocationForHeader()
        {
            var previewWidth = parameters.IsCursorHovering ? hoveredHeaderBoxWidth : headerBoxWidth;
            // Centred vertically on LineStart.Y: with Y 100 the 17-high box spans 91.5 to 108.5.
            return new RectangleF(parameters.LineEnd.X, parameters.LineStart.Y - headerBoxHeight / 2, previewWidth, headerBoxHeight);
        }
    }
}
