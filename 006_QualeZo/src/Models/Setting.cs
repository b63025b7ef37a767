using System;
using System.Xml.Linq;

namespace QualeZo.Models;

public class Setting<T> : Setting
{
    /// <summary>
    /// No parent and no guid, so this kind of setting is outside the serialized tree.
    /// </summary>
    public Setting() : base(null, null) { }

    public T Value { get; set; }

    [Obsolete("Will be removed after removing : Serializable from Setting")]
    public override void SetValueFromString(string stringValue)
    {
        //handled by subclass;
    }

    [Obsolete("Will be removed after removing : Serializable from Setting")]
    protected override string GetTypeString()
    {
        // Null type and value are written as missing attributes, since SetAttributeValue with null
        // removes the attribute.
        return null;
    }

    [Obsolete("Will be removed after removing : Serializable from Setting")]
    protected override string GetValueString()
    {
        return null;
    }
}

/// <summary>
/// Abstract superclass for generic settings, not used for calculation settings
/// </summary>
public abstract class Setting : Serializable
{
    /// <param name="stringValue">The new value that should be used when (de)serializing</param>
    public abstract void SetValueFromString(string stringValue);

    /// <returns>The targeted serialized string value</returns>
    protected abstract string GetValueString();

    /// <returns>The type name corresponding to the data types supported by web api</returns>
    protected abstract string GetTypeString();

    public string? Name { get; set; }

    protected Setting(Serializable? parent, string? guid = null) : base(parent, guid) { }

    /// <summary>
    /// Serializes the object to an XML with attributes for name, type, and value
    /// </summary>
    public override XElement ToXML()
    {
        var xml = new XElement("setting");
        xml.SetAttributeValue("type", GetTypeString());
        xml.SetAttributeValue("value", GetValueString());
        xml.SetAttributeValue("name", Name);
        return xml;
    }

    /// <param name="type">One of the datatypes supported by api</param>
    /// <returns>A strongly typed setting from a type, with empty value and guid</returns>
    public static Setting? CreateSettingFromTypeString(string type, Serializable? parent, string? guid = null)
    {
        // Names must match GetTypeString of each subclass exactly; an unknown type yields null.
        switch (type)
        {
            case "boolean":
                return new BooleanSetting(parent, guid);
            case "decimal":
                return new DecimalSetting(parent, guid);
            case "string":
                return new StringSetting(parent, guid);
            default:
                return null;
        }
    }

    /// <returns>A GroupNode where the children are serialized settings from a settings element</returns>
    public static GroupNode<Setting> FromXMLGroup(Serializable? parent, XElement settingsElement)
    {
        var settings = new GroupNode<Setting>("settings", "setting", parent);
        if (settingsElement != null)
        {
            // The group keeps the guid stored in XML so it stays the same after a reload and
            // resave.
            var guid = settingsElement?.Attribute("guid")?.Value;
            if (guid != null)
            {
                settings.Guid = new Guid(guid);
            }
            foreach (var settingElement in settingsElement.Elements())
            {
                // The setting is created with the group as its parent, so the following Add finds
                // it already attached and only raises its event.
                var setting = Setting.FromXML(settings, settingElement);
                if (setting != null)
                {
                    settings.Add(setting);
                }
            }
        }
        return settings;
    }

    /// <param name="settingElement">The XML for a single setting</param>
    /// <returns>A single serialized setting with value and name attribute</returns>
    public static Setting? FromXML(Serializable? parent, XElement settingElement)
    {
        Setting? s = null;
        try
        {
            var type = settingElement.Attribute("type")?.Value;
            var value = settingElement.Attribute("value")?.Value;
            var name = settingElement.Attribute("name")?.Value;
            // A setting missing any of type, value or name is skipped and null is returned.
            if (type != null && value != null && name != null)
            {
                var guid = settingElement.Attribute("guid")?.Value;
                s = Setting.CreateSettingFromTypeString(type, parent, guid);
                // An unknown type makes s null here; the resulting exception is caught and logged,
                // and null is returned.
                s.SetValueFromString(value);
                s.Name = name;
            }
        }
        catch (Exception e)
        {
            // Any parse failure is logged with the element and swallowed; callers see null.
            CoreGlobals.Logger?.Error("DeserializeSettings: Exception for xml " + settingElement, e);
        }
        return s;
    }
}
