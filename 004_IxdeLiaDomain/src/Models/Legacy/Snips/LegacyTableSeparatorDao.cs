/*
 * Legacy XML form of a table column separator, written as attributes of a "col_separator" element.
 * The class does not derive from LegacyXmlBase, so a missing attribute leaves zero or false.
 */
using IxdeLia.Domain.Enums;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Snips
{
    [XmlType("col_separator")]
    public class LegacyTableSeparatorDao
    {
        public LegacyTableSeparatorDao(TableSeparatorType tableSeparatorType, double position, bool isRemoved, bool isCustom)
        {
            // Stores the enum's number, not its name, in the "id" attribute. Renumbering
            // TableSeparatorType changes how stored files are read.
            TableSeparatorType = (int)tableSeparatorType;
            Position = position;
            IsRemoved = isRemoved;
            IsCustom = isCustom;
        }

        private LegacyTableSeparatorDao()
        {
            // used for serialization
        }

        [XmlAttribute("id")]
        public int TableSeparatorType { get; set; }

        [XmlAttribute("coordinate")]
        public double Position { get; set; }

        [XmlAttribute("custom")]
        public bool IsCustom { get; set; }

        [XmlAttribute("removed")]
        public bool IsRemoved { get; set; }
    }
}
