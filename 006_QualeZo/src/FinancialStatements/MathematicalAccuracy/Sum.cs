/*
 * Describes a found sum as a total cell plus its part cells, with flags for how the total compares
 * to the parts. Correct holds only when neither Wrong nor HasDeviation is set. ToString shows
 * values, e.g. "Sum: 100 (60+30+10)". GetTotalAndParts yields the parts first and the total last.
 */
using QualeZo.Models;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.FinancialStatements.MathematicalAccuracy
{
    public class Sum
    {
        public AmountCell Total { get; set; }

        public List<AmountCell> Parts { get; set; }

        public bool TotalOfTotals { get; set; }

        public bool IsJumpSum { get; set; }

        public bool Wrong { get; set; }

        public bool HasDeviation { get; set; }

        public decimal Deviation { get; set; }

        public bool Correct => !Wrong && !HasDeviation;

        public bool Extrapolated { get; set; }

        public Table Table { get; set; }

        public ReviewOrientation Orientation { get; set; } = ReviewOrientation.Up;

        public override string ToString() => $"Sum: {Total.Value} ({string.Join("+", Parts.Select(p => p.Value))})";

        public IEnumerable<AmountCell> GetTotalAndParts() => Parts.Concat(new[] { Total });
    }
}
