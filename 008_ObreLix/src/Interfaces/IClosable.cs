namespace ObreLix.Interfaces
{
    /// <summary>
    /// Defines an interface for classes that can be closed.
    /// </summary>
    public interface IClosable
    {
        /// <summary>
        /// Closes the current instance or resource.
        /// </summary>
        void Close();
    }
}
