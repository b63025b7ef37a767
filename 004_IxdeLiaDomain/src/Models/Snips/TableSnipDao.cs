/*
 * Table snip, Type always SnipType.Table. It adds a manual flag, a list of column separators and
 * an optional header separator coordinate to the name and rectangle. The legacy form stores the
 * same coordinate as an int that uses -1 for none.
 */
using System;
using System.Collections.Generic;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models.Snips
{
    public class TableSnipDao : RangedSnipDao
    {
        protected TableSnipDao()
        {
            // used for serialization
        }

        public TableSnipDao(
            Guid id,
            Guid documentId,
            bool isManual,
            string name,
            int pageNumber,
            float x1,
            float x2,
            float y1,
            float y2,
            List<TableSeparatorDao> separators,
            double? headersSeparatorCoordinate) : base(id, documentId, SnipType.Table, name, pageNumber, x1, x2, y1, y2)
        {
            IsManual = isManual;
            // Keeps the caller's list itself. Later changes to that list show up here, and null
            // stays null.
            Separators = separators;
            HeadersSeparatorCoordinate = headersSeparatorCoordinate;
        }

        [JsonProperty(PropertyName = "manual")]
        public bool IsManual { get; set; }

        [JsonProperty(PropertyName = "separator")]
        public List<TableSeparatorDao> Separators { get; set; }

        /// <summary>
        /// Null means no header separator. It is written as null rather than as a -1 marker.
        /// </summary>
        [JsonProperty(PropertyName = "headersSeparatorCoordinate")]
        public double? HeadersSeparatorCoordinate { get; set; }
    }
}
