/*
 * Holds a detected balance sheet with two asset sums and two liability sums, plus equity and cash
 * flow candidate lists that start empty rather than null.
 */
using System.Collections.Generic;
using QualeZo.FinancialStatements.MathematicalAccuracy;

namespace QualeZo.FinancialStatements.Context.Detectors.Statements
{
    public class Balance : Statement
    {
        public Sum AssetsCY { get; set; }
        public Sum AssetsPY { get; set; }
        public Sum LiabilitiesCY { get; set; }
        public Sum LiabilitiesPY { get; set; }
        public List<Equity> EquityCandidates { get; set; } = new List<Equity>();
        public List<CashFlow> CashFlowCandidates { get; set; } = new List<CashFlow>();
    }
}
