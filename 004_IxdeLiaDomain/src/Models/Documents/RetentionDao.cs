/*
 * Pairs a retention kind with an optional date for JSON as type and date; the parameterless
 * constructor yields NotSet with a null date.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Documents
{
    public class RetentionDao
    {
        public RetentionDao()
        {
            Type = RetentionType.NotSet;
            Date = null;
        }

        /// <summary>
        /// Stores both values as given without checking them against each other.
        /// </summary>
        public RetentionDao(RetentionType retentionType, DateTime? retentionDate)
        {
            Type = retentionType;
            Date = retentionDate;
        }

        [JsonProperty(PropertyName = "type")]
        public RetentionType Type { get; set; }

        [JsonProperty(PropertyName = "date")]
        public DateTime? Date { get; set; }
    }
}
