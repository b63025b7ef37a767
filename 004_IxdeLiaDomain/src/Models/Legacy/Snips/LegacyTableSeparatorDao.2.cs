/*
 * Holds one table separator position with custom and removed flags, written as a separator element
 * with x, y, custom and removed attributes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    [XmlType("separator")]
    public class LegacyTableSeparatorDao : LegacyXmlBase
    {
        /// <summary>
        /// Flags are taken removed first, then custom, the reverse of their declaration order.
        /// </summary>
        public LegacyTableSeparatorDao(double xPosition, double yPosition, bool isRemoved, bool isCustom)
        {
            XPosition = xPosition;
            YPosition = yPosition;
            IsRemoved = isRemoved;
            IsCustom = isCustom;
        }

        private LegacyTableSeparatorDao()
        {
        }

        [XmlAttribute("x")]
        [DefaultValue(-1)]
        public double XPosition { get; set; }

        /// <summary>
        /// True only for non-negative positions: -1 gives false, while 0 or 12.5 give true.
        /// </summary>
        [XmlIgnore]
        public bool ShouldSerializeXPosition => XPosition >= 0;

        [XmlAttribute("y")]
        [DefaultValue(-1)]
        public double YPosition { get; set; }

        [XmlIgnore]
        public bool ShouldSerializeYPosition => YPosition >= 0;

        [XmlAttribute("custom")]
        public bool IsCustom { get; set; }

        [XmlAttribute("removed")]
        public bool IsRemoved { get; set; }
    }
}
