/*
 * Holds one operation record: its kind, a numeric timestamp, an id and a string payload.
 */
using System;
using IxdeLia.Domain.Enums;

namespace IxdeLia.Domain.Models.DataStorage
{
    public class Operation
    {
        public OperationType Type { get; set; }
        public long TimeStamp { get; set; }
        public Guid Id { get; set; }
        public string Data { get; set; }
    }
}
