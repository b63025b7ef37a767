/*
 * JSON form of a table column separator. Unlike the legacy XML form, which writes an int id, it
 * keeps the separator kind as a TableSeparatorType.
 */
using Newtonsoft.Json;
using IxdeLia.Domain.Enums;

namespace IxdeLia.Domain.Models.Snips
{
    public class TableSeparatorDao
    {
        public TableSeparatorDao(TableSeparatorType tableSeparatorType, double position, bool isRemoved, bool isCustom)
        {
            TableSeparatorType = tableSeparatorType;
            Position = position;
            IsRemoved = isRemoved;
            IsCustom = isCustom;
        }
        
        private TableSeparatorDao()
        {
            // used for de-serialization
        }

        [JsonProperty(PropertyName = "type")]
        public TableSeparatorType TableSeparatorType { get; set; }

        [JsonProperty(PropertyName = "position")]
        public double Position { get; set; }

        /// <summary>
        /// The custom and removed flags are independent, so a separator can be both custom and
        /// removed.
        /// </summary>
        [JsonProperty(PropertyName = "custom")]
        public bool IsCustom { get; set; }

        [JsonProperty(PropertyName = "removed")]
        public bool IsRemoved { get; set; }
    }
}
