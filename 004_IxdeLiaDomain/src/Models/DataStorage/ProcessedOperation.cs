/*
 * Carries the same kind, id and timestamp as an operation, with the payload typed as T.
 */
using System;
using IxdeLia.Domain.Enums;

namespace IxdeLia.Domain.Models.DataStorage
{
    public class ProcessedOperation<T>
    {
        public OperationType Type { get; set; }
        public Guid Id { get; set; }
        public T DataRecord { get; set; }
        public long TimeStamp { get; set; }
    }
}
