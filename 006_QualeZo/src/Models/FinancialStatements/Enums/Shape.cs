/*
 * Lists the four shape kinds a drawable item can take.
 */
namespace QualeZo.Models.FinancialStatements.Enums
{
    public enum Shape
    {
        Rectangle,
        Line,
        DottedBorder,
        Border
    }
}
