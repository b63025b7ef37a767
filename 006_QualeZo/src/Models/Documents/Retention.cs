/*
 * Holds a document's retention kind and optional date, and decides whether a temporary retention
 * has reached its date.
 */
using System;
using IxdeLia.Domain.Enums;

namespace QualeZo.Models.Documents
{
    public class Retention
    {
        public Retention()
        {
            Type = RetentionType.Permanent;
            Date = null;
        }

        public Retention(RetentionType retentionType, DateTime? retentionDate)
        {
            Type = retentionType;
            Date = retentionDate;
        }

        public RetentionType Type { get; }

        public DateTime? Date { get; }

        public bool IsPastArchiveDate()
        {

            if (Type != RetentionType.Temporary)
                return false;

            if (Date == null)
                return false;

            // Compares calendar dates in local time, ignoring the time of day, so a date of today
            // already counts as past.
            return Date.Value.Date <= DateTime.Now.Date;
        }
    }
}
