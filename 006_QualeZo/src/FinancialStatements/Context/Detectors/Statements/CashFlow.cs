/*
 * A detected cash flow statement carrying two total amounts besides its inherited pages.
 */
using QualeZo.FinancialStatements.MathematicalAccuracy;

namespace QualeZo.FinancialStatements.Context.Detectors.Statements
{
    public class CashFlow : Statement
    {
        public AmountContext TotalCY { get; set; }
        public AmountContext TotalPY { get; set; }
    }
}
