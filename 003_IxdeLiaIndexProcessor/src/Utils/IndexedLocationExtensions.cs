/*
 * Builds a RectangleF from a location's left, top, width and height, and classifies date locations
 * by day-month order.
 */
using System.Drawing;
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class IndexedLocationExtensions
    {
        internal static RectangleF ToRectangleF(this IndexedLocation loc)
        {
            return new RectangleF(loc.Left, loc.Top, loc.Width, loc.Height);
        }

        internal static bool IsAmericanDate(this IndexedLocation loc)
        {
            // Written-month dates satisfy both this check and IsEuropeanDate.
            return loc is IndexedAmericanDateLocation || loc is IndexedWrittenMonthDateLocation;
        }

        internal static bool IsEuropeanDate(this IndexedLocation loc)
        {
            return loc is IndexedEuropeanDateLocation || loc is IndexedWrittenMonthDateLocation;
        }
    }
}
