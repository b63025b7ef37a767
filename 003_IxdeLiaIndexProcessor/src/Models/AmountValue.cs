/*
 * Holds one parsed amount: its decimal value, source text, number format, and flags for brackets
 * and partial matches.
 */
using IxdeLia.Index.Processor.Index;

namespace IxdeLia.Index.Processor.Models
{
    public class AmountValue
    {
        public decimal Decimal { get; set; }
        public string TextValue { get; set; }
        public AmountIndex.NumberFormat Format { get; set; }
        public bool HasBrackets { get; set; }
        public bool IsPartial { get; set; }
    }
}
