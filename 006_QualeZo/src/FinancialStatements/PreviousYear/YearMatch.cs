/*
 * Holds one pairing of a current-year amount with a previous-year amount, the table involved, both
 * indexed locations and a flag marking the pairing correct.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;

namespace QualeZo.FinancialStatements.PreviousYear
{
    public class YearMatch
    {
        public decimal Amount { get; set; }
        public decimal PyAmount { get; set; }
        public Table Table { get; set; }
        public IndexedLocation CurrentYearLocation { get; set; }
        public IndexedLocation PreviousYearLocation { get; set; }
        public bool Correct { get; set; }
    }
}
