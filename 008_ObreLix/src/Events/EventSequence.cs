namespace ObreLix.Events
{
    /// <summary>
    /// Sequences or actions.
    /// </summary>
    public enum EventSequence
    {
        /// <summary>Item state.</summary>
        OnNext,
        /// <summary>Completed.</summary>
        OnCompleted,
        /// <summary>Error.</summary>
        OnError
    }
}
