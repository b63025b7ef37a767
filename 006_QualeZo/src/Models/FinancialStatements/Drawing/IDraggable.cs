/*
 * Holds a tickmark's location offset and a flag marking that location as custom.
 */
using System.Drawing;

namespace QualeZo.Models.FinancialStatements.Drawing
{
    public interface IDraggable
    {
        PointF TickmarkLocationOffset { get; set; }
        bool CustomTickmarkLocation { get; set; }
    }
}
