/*
 * Adds to a drawable item the Shape kind it is drawn as.
 */
using QualeZo.Models.FinancialStatements.Enums;

namespace QualeZo.Models.FinancialStatements.Drawing
{
    public interface IDrawableShape : IDrawable
    {
        Shape Shape { set; get; }
    }
}
