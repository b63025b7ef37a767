/*
 * Pairs an integer year with a double score; both properties are freely settable.
 */
namespace QualeZo.FinancialStatements.Context.Detectors.Year
{
    public class ScoredYear
    {
        public int Year { get; set; }
        public double Score { get; set; }
    }
}
