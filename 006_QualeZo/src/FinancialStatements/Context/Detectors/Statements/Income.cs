/*
 * A detected income statement with two lists of possible totals, null until set, and a
 * comprehensive income candidate list that starts empty.
 */
using System.Collections.Generic;
using QualeZo.FinancialStatements.MathematicalAccuracy;

namespace QualeZo.FinancialStatements.Context.Detectors.Statements
{
    public class Income : Statement
    {
        public List<AmountContext> PossibleTotalCY { get; set; }
        public List<AmountContext> PossibleTotalPY { get; set; }
        public List<ComprehensiveIncome> ComprehensiveIncomeCandidates { get; set; } = new List<ComprehensiveIncome>();
    }
}
