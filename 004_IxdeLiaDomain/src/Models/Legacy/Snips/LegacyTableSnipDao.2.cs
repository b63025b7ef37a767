/*
 * Ranged snip for a table that adds a manual flag and a list of separators, each written as a
 * separator element directly inside the snip.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    [XmlType("snip")]
    public class LegacyTableSnipDao : LegacyRangedSnipDao
    {
        /// <summary>
        /// Unlike LegacySnipDao, isManual comes third, between type and name; the rest goes to the
        /// base unchanged.
        /// </summary>
        public LegacyTableSnipDao(Guid id, string type, bool isManual, string name, int pageNumber, float x1, float x2,
            float y1, float y2, bool deleted,
            List<LegacyTableSeparatorDao> separators) : base(id, type, name, pageNumber, x1, x2, y1, y2, deleted)
        {
            IsManual = isManual;
            Separators = separators;
        }

        private LegacyTableSnipDao()
        {
        }

        [XmlAttribute("manual")]
        public bool IsManual { get; set; }

        [XmlElement("separator")]
        public List<LegacyTableSeparatorDao> Separators { get; set; }
    }
}
