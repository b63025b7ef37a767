/*
 * Wraps settings under a settings element carrying a guid attribute; each LegacySettingDao is
 * written as a setting element directly inside it, with no extra list wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxdeLia.Domain.Models.Legacy.Settings
{
    [XmlType("settings")]
    public class LegacySettingsDao : IDao
    {
        private LegacySettingsDao()
        {
        }

        public LegacySettingsDao(Guid id, List<LegacySettingDao> settings)
        {
            Id = id;
            Settings = settings;
        }

        [XmlAttribute("guid")]
        public Guid Id { get; set; }

        [XmlElement("setting")]
        public List<LegacySettingDao> Settings { get; set; }
    }
}
