using System.Xml.Linq;

namespace QualeZo.Models;

/// <summary>
/// This is for types that do not have any elements
/// or other fixed structure and already existing XML
/// </summary>
public class SimpleSerializable : Serializable
{
    public bool SkipSerialization { get; set; }

    /// <param name="parent">The serializable that should have this in its <see cref="Serializable.XMLChildren"/></param>
    /// <param name="xml">The xml that should be serialized</param>
    /// <param name="guid">Null if the guid should be generated for the node</param>
    public SimpleSerializable(Serializable? parent, XElement? xml, string? guid = null) : base(parent, guid)
    {
        XML = xml;
        // Stamps this node's guid onto the held XML; the given element is changed in place, not
        // copied.
        XML?.SetAttributeValue("guid", Guid.ToString());
    }

    private XElement? XML;

    /// <summary>
    /// Allows the xml to be updated. Will not change general structure of the serializable
    /// </summary>
    public void SetXML(XElement? xml)
    {
        XML = xml;
        XML?.SetAttributeValue("guid", Guid.ToString());
    }

    /// <returns>A copy of the serialized XML sent when creating the class</returns>
    public override XElement? ToXML()
    {
        if (XML == null)
        {
            return null;
        }
        // Copy so the guid attribute added during serialization does not touch the held XML.
        XElement xml = new XElement(XML)
        {
            //Element names are case insensitive but the default
            //XElement constructor does not lowercase innercase names,
            // All user settings are read in these funny 
            //cases and were  not serialized with lowercase anyways,
            //so it's not neccesary to start doing that now
            Name = XML.Name.LocalName
        };
        return xml;
    }

    /// <returns>True if SkipSerialization is set</returns>
    public override bool ShouldSkipSerialization()
    {
        return SkipSerialization;
    }
}
