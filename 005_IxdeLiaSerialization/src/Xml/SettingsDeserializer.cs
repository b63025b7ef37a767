/*
 * Reads one legacy setting XML element into the current setting model. The element is parsed into
 * the legacy class and its required fields are checked. The type text is then mapped to a
 * SettingType before the result is built. A null element or any missing required field returns
 * null, while unrecognized type text throws instead.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models;
using IxdeLia.Domain.Models.Legacy.Settings;
using IxdeLia.Serialization.Xml.Attributes;
using System;
using System.Xml.Linq;

namespace IxdeLia.Serialization.Xml
{
    public static class SettingsDeserializer
    {
        /// <summary>
        /// Element names for a single setting and for the settings container.
        /// </summary>
        public const string XMLName = "setting";
        public const string GroupXMLName = "settings";

        [XMLAttr]
        public const string XMLAttributeType = "type";
        [XMLAttr]
        public const string XMLAttributeValue = "value";
        [XMLAttr]
        public const string XMLAttributeName = "name";

        public static SettingDao DeserializeSetting(XElement settingElement)
        {
            if (settingElement is null)
            {
                return null;
            }

            LegacySettingDao setting = XmlSerializerWrapper.DeserializeObject<LegacySettingDao>(settingElement.ToString());
            // All three text fields are required; an element missing any of them is skipped with
            // null rather than an exception.
            if (setting.Type is null || setting.Value is null || setting.Name is null)
            {
                return null;
            }

            SettingType settingType;

            // Type text is the lower-case name LegacySettingDaoMapster writes, matched exactly and
            // case-sensitively; any other value, even "Boolean", throws ArgumentException.
            switch (setting.Type)
            {
                case "boolean":
                    settingType = SettingType.Boolean;
                    break;
                case "string":
                    settingType = SettingType.String;
                    break;
                case "decimal":
                    settingType = SettingType.Decimal;
                    break;
                case "int":
                    settingType = SettingType.Int;
                    break;
                case "datetime":
                    settingType = SettingType.DateTime;
                    break;
                default:
                    throw new ArgumentException();
            }

            // The id is passed through unchanged from the legacy element, and Value stays a string
            // whatever the type.
            return new SettingDao(setting.Id, settingType, setting.Name, setting.Value);
        }
    }
}
