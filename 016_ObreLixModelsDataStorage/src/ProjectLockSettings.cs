namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Bound through IOptions; LockTimeout is read once when ProjectLockService is created.
    /// </summary>
    public class ProjectLockSettings
    {
        /// <summary>
        /// Default lock timeout in minutes
        /// </summary>
        public int LockTimeout { get; set; } = 5;
    }
}
