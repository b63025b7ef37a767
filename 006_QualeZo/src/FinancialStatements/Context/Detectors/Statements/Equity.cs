/*
 * A detected equity statement with two total amounts and a list of income candidates that starts
 * empty, so callers can add without a null check.
 */
using System.Collections.Generic;
using QualeZo.FinancialStatements.MathematicalAccuracy;

namespace QualeZo.FinancialStatements.Context.Detectors.Statements
{
    public class Equity : Statement
    {
        public AmountContext TotalCY { get; set; }
        public AmountContext TotalPY { get; set; }
        public List<Income> IncomeCandidates { get; set; } = new List<Income>();
    }
}
