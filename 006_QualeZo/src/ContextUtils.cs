/*
 * Compares amount cells and their parent sums in financial-statement contexts. Sums can be matched
 * by the values of their parts or by the Parts objects themselves, and a cell's row and column can
 * be searched for expected amounts.
 */
using QualeZo.FinancialStatements.Context;
using QualeZo.Models;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo
{
    public static class ContextUtils
    {
        public static bool ParentSumPartsAreEqual(AmountContext a, AmountContext b) =>
            (a.IsPart && b.IsPart
            && CellAmountsAreEqual(a.PartOfSum.Parts, b.PartOfSum.Parts))
            || (a.IsTotal && b.IsTotal
            && CellAmountsAreEqual(a.TotalOfSum.Parts, b.TotalOfSum.Parts));

        public static bool ParentSumReferencesAreEqual(AmountContext a, AmountContext b) =>
            (a.IsPart && b.IsPart
            && a.PartOfSum.Parts == b.PartOfSum.Parts)
            || (a.IsTotal && b.IsTotal
            && a.TotalOfSum.Parts == b.TotalOfSum.Parts);

        /// <summary>
        /// Treats both sequences as multisets of values: the counts must match, then each side is
        /// sorted by Value and paired. Example: {3,1,2} and {2,3,1} match, but {1,1,2} and {1,2,2}
        /// do not.
        /// </summary>
        public static bool CellAmountsAreEqual(IEnumerable<AmountCell> cellsA, IEnumerable<AmountCell> cellsB)
        {
            if (cellsA.Count() == cellsB.Count())
            {
                return cellsA.OrderBy(a => a.Value).Zip(cellsB.OrderBy(b => b.Value), (a, b) => (a, b))
                .All(pair => pair.Item1.Value == pair.Item2.Value);
            }

            return false;
        }

        public static RowOrColumn GetAxisForCell(AmountCell cell, bool vertical) => vertical ? cell.Table.Columns[cell.Column] : cell.Table.Rows[cell.Row];

        public static bool AnyAmountFoundInContextRowOrColumn(IEnumerable<decimal> expected, AmountContext context)
        {
            var row = context.Cell.Table.Rows[context.Cell.Row];
            var column = context.Cell.Table.Columns[context.Cell.Column];
            // The context cell sits in both its row and its column, so it is checked twice. An
            // empty expected list gives false.
            var combined = row.Cells.Concat(column.Cells).Cast<AmountCell>();

            return expected.Any(val => combined.Any(c2 => c2.Value == val));
        }
    }
}
