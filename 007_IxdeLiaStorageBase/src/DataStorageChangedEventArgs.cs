/*
 * Event arguments carrying the list of processed operations supplied at construction.
 */
using IxdeLia.Domain.Models.DataStorage;
using System;
using System.Collections.Generic;

namespace IxdeLia.Storage.Base
{
    public partial class DataStorageChangedEventArgs<T> : EventArgs {
        public DataStorageChangedEventArgs(List<ProcessedOperation<T>> processedOperations) {
            // The constructor itself does no null check on the list.
            ProcessedOperations = processedOperations;
        }
    }
}
