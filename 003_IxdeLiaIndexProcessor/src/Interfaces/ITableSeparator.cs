/*
 * Separator at a coordinate, with flags for custom and removed.
 */
namespace IxdeLia.Index.Processor.Interfaces
{
    public interface ITableSeparator
    {
        double Coord { get; }
        bool Custom { get; }
        bool Removed { get; }
    }
}
