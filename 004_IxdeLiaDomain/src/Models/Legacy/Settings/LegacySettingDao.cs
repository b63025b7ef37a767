/*
 * Writes one setting as a setting XML element with guid, type, name and value attributes;
 * LegacySettingDaoMapster fills Type with the lower-cased enum name.
 */
using System;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Settings
{
    [XmlType("setting")]
    public class LegacySettingDao : IDao
    {
        [XmlAttribute("guid")]
        public Guid Id { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
