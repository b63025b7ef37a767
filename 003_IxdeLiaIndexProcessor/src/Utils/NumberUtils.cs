/*
 * Checks whether two one-dimensional intervals overlap by more than a fraction of either
 * interval's length; the second method first rejects any case where b is shorter than a.
 */
using System;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class NumberUtils
    {
        internal static bool CoordsOverlap(this double aStart, double aEnd, double bStart, double bEnd,
            double overlapFraction = 0.001)
        {
            // Clamping at zero makes separate intervals give 0. For example, [0,10] and [8,20]
            // share 2, which is 0.2 of a's length and passes the default 0.001.
            double overlap = Math.Max(0.0, Math.Min(aEnd, bEnd) - Math.Max(aStart, bStart));
            return overlap / (aEnd - aStart) > overlapFraction || overlap / (bEnd - bStart) > overlapFraction;
        }

        internal static bool CoordsOverlapWithMaximum(double aStart, double aEnd, double bStart, double bEnd)
        {
            // If b's length is more than 0.001 below a's length, the result is false without any
            // overlap being measured.
            if (Math.Abs(bEnd - bStart) + 0.001 < Math.Abs(aEnd - aStart))
            {
                return false;
            }

            double overlap = Math.Max(0.0, Math.Min(aEnd, bEnd) - Math.Max(aStart, bStart));
            return overlap / (aEnd - aStart) > 0.001 || overlap / (bEnd - bStart) > 0.001;
        }
    }
}
