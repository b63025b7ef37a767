/*
 * Legacy table snip, written as a "snip" element. It adds a manual flag, repeated col_separator
 * children and an optional header separator coordinate to the ranged snip fields. Type, name and
 * deleted flag go to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    [XmlType("snip")]
    public class LegacyTableSnipDao : LegacyRangedSnipDao
    {
        public LegacyTableSnipDao(
            Guid id,
            string type,
            bool isManual,
            string name,
            int pageNumber,
            float x1,
            float x2,
            float y1,
            float y2,
            bool deleted,
            List<LegacyTableSeparatorDao> separators,
            int? headersSeparatorCoordinate)
            : base(id, type, name, pageNumber, x1, x2, y1, y2, deleted)
        {
            IsManual = isManual;
            // The list is copied into a new array. A null list stays null, and then no
            // col_separator children are written.
            Separators = separators?.ToArray();
            // A null coordinate becomes -1. Because -1 matches the DefaultValue, the attribute is
            // left out of the XML.
            HeadersSeparatorCoordinate = headersSeparatorCoordinate ?? -1;
        }

        private LegacyTableSnipDao()
        {
            // used for serialization
        }

        [XmlAttribute("manual")]
        public bool IsManual { get; set; }

        /// <summary>
        /// Setting XmlElement on the array writes each separator directly under the snip element,
        /// with no wrapper element.
        /// </summary>
        [XmlElementAttribute(ElementName = "col_separator")]
        public LegacyTableSeparatorDao[] Separators { get; set; }

        /// <summary>
        /// No coordinate is stored as -1, the default, which is not written: XmlSerializer cannot
        /// write a nullable int as an attribute.
        /// </summary>
        [XmlAttribute("separatorStart")]
        [DefaultValue(-1)]
        public int HeadersSeparatorCoordinate { get; set; }
    }
}
