/*
 * A named setting whose kind is a SettingType and whose value is always a string, written to JSON
 * under lower-case names. Callers must parse the string according to Type. LegacyIxdeLiaDao
 * converts these to the legacy form with MapToLegacySetting.
 */
using System;
using IxdeLia.Domain.Enums;
using Newtonsoft.Json;

namespace IxdeLia.Domain.Models
{
    public class SettingDao : IDao
    {
        public SettingDao(Guid id, SettingType type, string name, string value)
        {
            Id = id;
            Type = type;
            Name = name;
            Value = value;
        }

        protected SettingDao()
        {
            // used for serialization
        }

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "type")]
        public SettingType Type { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
