/*
 * Holds a serialized workbook text and converts it to and from a single XML element that stores
 * the text in one attribute.
 */
using System;
using System.Xml.Linq;
using QualeZo.Models;

using IxdeLia.Serialization.Xml.Attributes;

namespace QualeZo.DocumentMatching
{
    public class TemplateSheet : Serializable
    {
        [XMLAttr]
        public static readonly string XMLAttributeValue = "value";
        public static readonly string XMLName = "templateSheet";

        public string SerializedWorkbookWithSheet { get; set; }

        public TemplateSheet(string serializedWorkbook, Serializable parent = null, string guid = null) : base(parent, guid)
        {
            this.SerializedWorkbookWithSheet = serializedWorkbook;
        }

        public override XElement ToXML()
        {
            var rootNode = new XElement(XMLName);
            // A null or empty string writes no attribute, so after a round trip through FromXML an
            // empty string comes back as null.
            if (!string.IsNullOrEmpty(this.SerializedWorkbookWithSheet))
            {
                rootNode.SetAttributeValue(XMLAttributeValue, this.SerializedWorkbookWithSheet);
            }
            return rootNode;
        }

        public static TemplateSheet FromXML(Serializable parent, XElement xmlElement)
        {
            TemplateSheet templateSheet = null;

            if (xmlElement != null)
            {
                // A null element gives null instead of an instance, and an element without the
                // attribute gives a sheet whose text is null.
                templateSheet = new TemplateSheet(xmlElement.Attribute(XMLAttributeValue)?.Value, parent);
            }

            return templateSheet;
        }
    }
}
