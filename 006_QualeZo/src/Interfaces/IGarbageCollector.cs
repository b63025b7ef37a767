namespace QualeZo.Interfaces
{
    /// <summary>
    /// Wraps forced garbage collection behind an interface.
    /// </summary>
    public interface IGarbageCollector
    {
        /// <summary>
        /// Runs the garbage collector on the current thread until all collections are done. Large Object Heap objects
        /// are cleaned up as well after running.
        /// </summary>
        /// <param name="compactLargeObjectHeap">whether the LOH needs to be compacted to free more space</param>
        void RunGC(bool compactLargeObjectHeap = true);
    }
}
