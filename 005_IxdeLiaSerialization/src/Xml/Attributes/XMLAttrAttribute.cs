/*
 * Empty marker attribute; SettingsDeserializer tags its XML attribute-name constants with it.
 */
using System;

namespace IxdeLia.Serialization.Xml.Attributes
{
    public class XMLAttrAttribute : Attribute
    {
    }
}
