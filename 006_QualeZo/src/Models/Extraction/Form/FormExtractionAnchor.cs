/*
 * A text anchor of a form extraction, holding a target snip and two rectangles and serialized as
 * one XML element of attributes. TargetRectangle is the working position, while SavedRectangle is
 * what ToXML writes; SetTarget changes only the former and ChangeSavingRectangle only the latter.
 * FromXMLGroup reads elements back without a target snip, so Target stays null until SetTarget
 * supplies one.
 */
using IxdeLia.Serialization.Xml.Attributes;
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;

namespace QualeZo.Models.Extraction.Form
{
    public class FormExtractionAnchor : Serializable
    {
        public static readonly string XMLName = "anchor";
        public static readonly string GroupXMLName = "anchors";
        [XMLAttr]
        public static readonly string XMLAttributeText = "text";
        [XMLAttr]
        public static readonly string XMLAttributeType = "type";
        [XMLAttr]
        public static readonly string XMLAttributeX = "x";
        [XMLAttr]
        public static readonly string XMLAttributeY = "y";
        [XMLAttr]
        public static readonly string XMLAttributeWidth = "width";
        [XMLAttr]
        public static readonly string XMLAttributeHeight = "height";

        public Snip Target { get; private set; }

        public RectangleF TargetRectangle { get; set; }

        public string Text { get; private set; }

        public string Type { get; private set; }

        public override string[] XMLChildren
        {
            get
            {
                return new string[] { "snip" };
            }
        }

        /// <summary>
        /// A null parent throws ArgumentNullException; without a savedRectangle, the saved position
        /// starts equal to the target rectangle.
        /// </summary>
        public FormExtractionAnchor(Snip target, RectangleF targetRectangle, string text, Serializable parent, RectangleF? savedRectangle = null, string guid = null) : base(parent, guid)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            this.Target = target;
            this.TargetRectangle = targetRectangle;
            this.Text = text;
            this.SavedRectangle = savedRectangle ?? targetRectangle;
        }
     
        public RectangleF SavedRectangle { get; set; }

        /// <summary>
        /// Writes Text, Type and SavedRectangle only; the snip named in XMLChildren is not written.
        /// SetAttributeValue drops an attribute whose value is null, so a null Type or Text gives
        /// no attribute, and XAttribute writes the floats in an invariant format.
        /// </summary>
        public override XElement ToXML()
        {
            var xElement = new XElement(XMLName);
            xElement.SetAttributeValue(XMLAttributeText, Text);
            xElement.SetAttributeValue(XMLAttributeType, Type);
            xElement.SetAttributeValue(XMLAttributeX, SavedRectangle.X);
            xElement.SetAttributeValue(XMLAttributeY, SavedRectangle.Y);
            xElement.SetAttributeValue(XMLAttributeWidth, SavedRectangle.Width);
            xElement.SetAttributeValue(XMLAttributeHeight, SavedRectangle.Height);
            return xElement;
        }
        public void SetTarget(Snip target, RectangleF targetRectangle)
        {
            this.Target = target;
            this.TargetRectangle = targetRectangle;
        }
        public void ChangeSavingRectangle(RectangleF toBeSaved)
        {
            this.SavedRectangle = toBeSaved;
        }
        public static GroupNode<FormExtractionAnchor> FromXMLGroup(Serializable parent, XElement extractionAnchorsElement)
        {
            var extractionAnchors = new GroupNode<FormExtractionAnchor>(GroupXMLName, XMLName, parent);
            if (extractionAnchorsElement != null)
            {
                foreach (var anchorElement in extractionAnchorsElement.Elements())
                {
                    try
                    {
                        // Elements without a text attribute are skipped without logging.
                        var text = anchorElement.Attribute(XMLAttributeText)?.Value;
                        if (text != null)
                        {
                            // Coordinates use Extraction's attribute names and the invariant
                            // culture. A missing value becomes -1, while a malformed one throws,
                            // so the element is logged and skipped. Example: x="12.5" with no
                            // width gives a rectangle at x 12.5 with width -1.
                            var x = float.Parse(anchorElement.Attribute(Extraction.XMLAttributeX)?.Value ?? "-1", CultureInfo.InvariantCulture);
                            var y = float.Parse(anchorElement.Attribute(Extraction.XMLAttributeY)?.Value ?? "-1", CultureInfo.InvariantCulture);
                            var width = float.Parse(anchorElement.Attribute(Extraction.XMLAttributeWidth)?.Value ?? "-1", CultureInfo.InvariantCulture);
                            var height = float.Parse(anchorElement.Attribute(Extraction.XMLAttributeHeight)?.Value ?? "-1", CultureInfo.InvariantCulture);
                            // The target and saved rectangles start identical, and Target is null.
                            var anchor = new FormExtractionAnchor(null, new RectangleF(x, y, width, height), text, extractionAnchors, new RectangleF(x, y, width, height));
                            extractionAnchors.Add(anchor);
                        }
                    }
                    catch (Exception e)
                    {
                        CoreGlobals.Logger.Error("DeserializeExtractionAnchors: Exception for xml " + anchorElement, e);
                    }
                }
            }
            return extractionAnchors;
        }
    }
}
