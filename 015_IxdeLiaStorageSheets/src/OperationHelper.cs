/*
 * Turns four raw worksheet cell values into an Operation and returns null when any of them is
 * null. Otherwise each value is parsed from its string form, so malformed text throws from
 * long.Parse, Enum.Parse or Guid.Parse.
 */
using System;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.DataStorage;

namespace IxdeLia.Storage.Sheets
{
    public static class OperationHelper
    {
        public static Operation ParseOperation(
            object timestamp,
            object operationType,
            object recordId,
            object userDataRecord)
        {
            if (timestamp == null || operationType == null || recordId == null || userDataRecord == null)
            {
                return null;
            }

            return new Operation
            {
                TimeStamp = long.Parse(timestamp.ToString()),
                Type = (OperationType)Enum.Parse(typeof(OperationType), operationType.ToString()),
                Id = Guid.Parse(recordId.ToString()),
                Data = userDataRecord.ToString()
            };
        }
    }
}
