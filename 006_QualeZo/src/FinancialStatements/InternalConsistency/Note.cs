/*
 * Holds one note's number, page, label pieces and amounts. It also rebuilds text from the label
 * pieces: with pieces "Note", "12" and "Sales", GetPrefix gives "Note" (pieces until the first one
 * containing a digit) and GetLabel gives "Note12Sales", joined without separators.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.FinancialStatements.InternalConsistency
{
    [DebuggerDisplay("Note {Number} on page {PageNumber}")]
    public class Note
    {
        public int Number { get; set; }
        public int PageNumber { get; set; }
        public IndexedLocation TableLabelLocation { get; set; }
        public List<IndexValue<string>> Label { get; set; }
        public string TableLabel { get; set; } = string.Empty;

        public List<IndexValue<decimal>> AmountsInNote { get; set; } =
            new List<IndexValue<decimal>>();

        public IndexValue<decimal> AmountIndexValue { get; set; }

        public string GetPrefix() =>
            string.Concat(Label.TakeWhile(iv => !iv.Value.Any(t => char.IsDigit(t))).Select(iv => iv.Value));
        
        public string GetLabel() =>
            string.Concat(Label.Select(iv => iv.Value));
    }
}
