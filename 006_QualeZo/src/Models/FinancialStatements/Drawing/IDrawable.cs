/*
 * Gives a drawable item its bounding rectangle and its brush colour.
 */
using System.Drawing;

namespace QualeZo.Models.FinancialStatements.Drawing
{
    public interface IDrawable
    {
        RectangleF Coordinates { get; set; }
        Color ColorBrush { get; set; }
    }
}
