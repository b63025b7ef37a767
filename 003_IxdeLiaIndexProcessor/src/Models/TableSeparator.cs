/*
 * One table separator at a single coordinate, flagged as custom or removed; Removed starts false.
 */
using IxdeLia.Index.Processor.Interfaces;

namespace IxdeLia.Index.Processor.Models
{
    public class TableSeparator : ITableSeparator
    {
        public double Coord { get; set; }
        public bool Custom { get; set; }
        public bool Removed { get; set; }

        public TableSeparator(double coord, bool custom)
        {
            Coord = coord;
            Custom = custom;
        }
    }
}
