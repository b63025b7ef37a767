using IxdeLia.Domain.Models.DataStorage;
using System.Collections.Generic;

namespace IxdeLia.Storage.Base
{
    public partial class DataStorageChangedEventArgs<T>
    {
        /// <summary>
        /// The operations that changed the stored records, in the order they were processed.
        /// </summary>
        public List<ProcessedOperation<T>> ProcessedOperations { get; }
    }
}
