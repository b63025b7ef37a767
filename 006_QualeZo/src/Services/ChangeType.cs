namespace QualeZo.Services
{
    /// <summary>
    /// Marks an item as removed or added, with REMOVED as zero.
    /// </summary>
    public enum ChangeType
    {
        REMOVED,
        ADDED
    }
}
