/*
 * Wraps a decimal index value as a table cell. Setting Data also moves the cell's Rectangle to
 * that value's rectangle, and the cell counts as empty until Data is set.
 */
using System.Diagnostics;
using System.Drawing;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.Models
{
    [DebuggerDisplay("Value: {Value}")]
    public class AmountCell : TableCell
    {
        private IndexValue<decimal> data;

        public IndexValue<decimal> Data
        {
            get => data;
            set
            {
                data = value;
                Rectangle = value.Rectangle;
            }
        }

        /// <summary>
        /// Value and IndexedLocation both dereference Data, so read them only when IsEmpty is
        /// false.
        /// </summary>
        public override bool IsEmpty => Data == null;
        public IndexedLocation IndexedLocation => Data.IndexedLocation;

        public decimal Value => Data.Value;

        public AmountCell Copy()
        {
            var copy = new AmountCell
            {
                Table = Table,
                PageNumber = PageNumber,
                Row = Row,
                Column = Column
            };
            // Copying through the Data setter keeps Rectangle in step. It is skipped for a null
            // Data because the setter reads value.Rectangle.
            if (Data != null)
                copy.Data = Data;
            return copy;
        }
    }
}
