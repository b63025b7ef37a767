/*
 * Forces a garbage collection, first flagging the large object heap for one compaction unless
 * compactLargeObjectHeap is false.
 */
using System;
using System.Runtime;

namespace QualeZo.Utils
{
    public static class SystemUtils
    {
        public static void RunGC(bool compactLargeObjectHeap = true)
        {
            if (compactLargeObjectHeap)
            {
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            }

            GC.Collect();
        }
    }
}
