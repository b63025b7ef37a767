/*
 * Combines drawable bounds and draggable offset with the text and font to draw.
 */
using System.Drawing;

namespace QualeZo.Models.FinancialStatements.Drawing
{
    public interface IDrawableText : IDrawable, IDraggable
    {
        string Text { get; set; }
        Font Font { get; set; }
    }
}
