/*
 * A detected comprehensive income statement with two lists of possible total amounts, both null
 * until assigned.
 */
using System.Collections.Generic;
using QualeZo.FinancialStatements.MathematicalAccuracy;

namespace QualeZo.FinancialStatements.Context.Detectors.Statements
{
    public class ComprehensiveIncome : Statement
    {
        public List<AmountContext> PossibleTotalCY { get; set; }
        public List<AmountContext> PossibleTotalPY { get; set; }
    }
}
