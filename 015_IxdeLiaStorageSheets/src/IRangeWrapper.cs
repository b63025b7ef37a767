using System;

namespace IxdeLia.Storage.Sheets
{
    /// <summary>
    /// Disposable so that the underlying interop range can be released by its owner.
    /// </summary>
    public interface IRangeWrapper : IDisposable
    {
        /// <summary>
        /// Used for unit testing, we need an injection pattern to pass unit tests
        /// Because of the this RangeWrapper interface, you can use complex interop logic outside of the class
        /// and still pass the integration tests
        /// </summary>
        object GetRange();

        /// <summary>
        /// Very low level function for clearing contents; some functions like Archive use this
        /// because it's much faster and if you need to clear the cells and then write data
        /// immediately afterward, unnecessary
        /// </summary>
        void ClearContents();
    }
}
