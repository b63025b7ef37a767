/*
 * Exposes SystemUtils.RunGC through IGarbageCollector, compacting the large object heap unless the
 * caller passes false.
 */
using QualeZo.Interfaces;
using QualeZo.Utils;

namespace QualeZo.Services
{
    public class GarbageCollectionService : IGarbageCollector
    {
        public void RunGC(bool compactLargeObjectHeap = true)
        {
            SystemUtils.RunGC(compactLargeObjectHeap);
        }
    }
}
