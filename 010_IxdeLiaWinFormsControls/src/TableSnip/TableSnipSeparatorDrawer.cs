/*
 * Paints an ordinary row or column separator: a solid line for an existing separator, a
 * translucent dashed line for one about to be added. For editable snips it also trims one end of
 * the line and fills a box there with a minus or plus sign, plus a grip when HandleLocation is
 * set. Draw trims first because the box rectangle is derived from the trimmed end, and it restores
 * the caller's smoothing mode afterwards. The trimmed LineStart or LineEnd remains in the caller's
 * parameters.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IxdeLia.WinForms.Controls.TableSnip
{
    public class TableSnipSeparatorDrawer
    {
        private static readonly Color boxHoverColor = Color.FromArgb(0xFF, 90, 34, 129);
        private static readonly Color boxColor = Color.FromArgb(0xFF, 71, 9, 114);
        /// <summary>
        /// Alpha 77 for the box and 54 for the line keep a preview of a separator to add
        /// translucent.
        /// </summary>
        private static readonly Color boxToAddColor = Color.FromArgb(77, boxHoverColor);

        private static readonly Color separatorColor = Color.FromArgb(0xFF, 137, 83, 167);
        private static readonly Color separatorToAddColor = Color.FromArgb(54, separatorColor);

        private const float boxSize = 17;

        private readonly TableSnipSeparatorParameters parameters;
        private readonly Graphics graphics;
        
        public TableSnipSeparatorDrawer(Graphics graphics, TableSnipSeparatorParameters parameters)
        {
            this.parameters = parameters;
            this.graphics = graphics;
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
            // The box is placed from the adjusted end, so the half unit shifts the box as well. A
            // new row separator starting at X 0 then starts at 17.5, with its box spanning 0.5 to
            // 17.5. An existing one ending at 300 ends at 283.5, with its box spanning 283.5 to
            // 300.5.
            var lineAdjust = 0.5f;
            
            // New separators give up the start of the line and existing ones the end; rows are
            // trimmed along X, columns along Y.
            if (parameters.IsRow)
            {
                if (parameters.IsNewSeparator)
                {
                    parameters.LineStart = new PointF(parameters.LineStart.X + boxSize + lineAdjust, parameters.LineStart.Y);
                }
                else
                {
                    parameters.LineEnd = new PointF(parameters.LineEnd.X - boxSize + lineAdjust, parameters.LineEnd.Y);
                }
            }
            else
            {
                if (parameters.IsNewSeparator)
                {
                    parameters.LineStart = new PointF(parameters.LineStart.X, parameters.LineStart.Y + boxSize + lineAdjust);
                }
                else
                {
                    parameters.LineEnd = new PointF(parameters.LineEnd.X, parameters.LineEnd.Y - boxSize + lineAdjust);
                }
            }
        }

        /// <summary>
        /// Puts the 17-unit square just beyond the trimmed end and centres it across the line. Read
        /// only after AdjustLineForBox has run.
        /// </summary>
        private RectangleF GetBoxRectangle()
        {
            if (parameters.IsRow)
            {
                if (parameters.IsNewSeparator)
                {
                    return new RectangleF(parameters.LineStart.X - boxSize, parameters.LineStart.Y - boxSize / 2, boxSize, boxSize);
                }
                else
                {
                    return new RectangleF(parameters.LineEnd.X, parameters.LineEnd.Y - boxSize / 2, boxSize, boxSize);
                }
            }
            else
            {
                if (parameters.IsNewSeparator)
                {
                    return new RectangleF(parameters.LineStart.X - boxSize / 2, parameters.LineStart.Y - boxSize, boxSize, boxSize);
                }
                else
                {
                    return new RectangleF(parameters.LineEnd.X - boxSize / 2, parameters.LineEnd.Y, boxSize, boxSize);
                }
            }
        }

        private void DrawSeparator()
        {
            DrawLine();
            
            if (!parameters.IsEditableSnip)
            {
                return;
            }
            
            var boxColor = GetBoxColor();

            DrawMoveHandle(boxColor);
            DrawBox(boxColor);
        }

        /// <summary>
        /// A new separator always gets the preview colour, even when hovered or pressed. Otherwise
        /// hovering or pressing switches to the hover colour, and the grip shares whichever colour
        /// is chosen.
        /// </summary>
        private Color GetBoxColor()
        {
            if (parameters.IsNewSeparator)
            {
                return boxToAddColor;
            }

            if (!parameters.IsCursorHovering && !parameters.IsPressing)
            {
                return boxColor;
            }

            return boxHoverColor;
        }

        private void DrawLine()
        {
            using (var pen = GetLinePen())
            {
                graphics.DrawLine(pen, parameters.LineStart.X, parameters.LineStart.Y, parameters.LineEnd.X, parameters.LineEnd.Y);
            }
        }

        private void DrawMoveHandle(Color boxColor)
        {
            if (parameters.HandleLocation.HasValue)
            {
                new TableSnipSeparatorMoveHandleDrawer(graphics, parameters, boxColor).Draw();
            }
        }

        private void DrawBox(Color color)
        {
            var boxRectangle = GetBoxRectangle();

            new TableSnipSeparatorBoxDrawer(graphics, parameters, color, boxRectangle).DrawBoxWithSign();
        }

        private Pen GetLinePen()
        {
            if (parameters.IsNewSeparator)
            {
                var pen = new Pen(separatorToAddColor);
                pen.DashStyle = DashStyle.Custom;
                // Dashes and gaps are each 2 pen widths long, which is 2 units with this 1-wide
                // pen.
                pen.DashPattern = new[] { 2f, 2f };
                return pen;
            }
            
            return new Pen(separatorColor);
        }
    }
}
