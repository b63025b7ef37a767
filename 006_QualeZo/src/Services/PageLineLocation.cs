/*
 * Holds a page number together with a line coordinate as a mutable value type.
 */
namespace QualeZo.Services;

public struct PageLineLocation
{
    public int PageNumber { get; set; }
    public int LineCoordinate { get; set; }
}
