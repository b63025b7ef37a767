/*
 * Internal enum naming a left or right side.
 */
namespace IxdeLia.Index.Processor.Utils
{
    internal enum Position
    {
        LEFT,
        RIGHT
    }
}
