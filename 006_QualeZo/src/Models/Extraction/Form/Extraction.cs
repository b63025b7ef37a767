/*
 * Models a form extraction: a rectangle on a target snip whose value is computed from that target,
 * with settings written to and read from one XML element. It keeps two rectangles. TargetRectangle
 * is the working area that ToRectangleF reports, while SavedRectangle is what ToXML writes;
 * SetTarget moves only the first, and ChangeSavingRectangle moves both. DeserializeExtraction
 * rebuilds an instance from the element's attributes and leaves Target null.
 * TryGetResultForDocument reads a per-document result either from the target itself or from
 * LastResult's extracted values.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.AzureDocumentIntelligence.Models;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Interfaces;

namespace QualeZo.Models.Extraction.Form
{
    public class Extraction : Serializable, IConvertableToRectangleF
    {
        public static readonly string XMLName = "extraction";
        public static readonly string GroupXMLName = "extractions";
        /// <summary>
        /// These attribute names are shared by ToXML and DeserializeExtraction. If one is renamed,
        /// existing XML falls back to the defaults used for a missing attribute: -1 for coordinates
        /// and 1 for match frequency.
        /// </summary>
        [XMLAttr] public static readonly string XMLAttributeHeader = "header";
        [XMLAttr] public static readonly string XMLAttributeMatchFrequency = "matchFrequency";
        [XMLAttr] public static readonly string XMLAttributeX = "x";
        [XMLAttr] public static readonly string XMLAttributeY = "y";
        [XMLAttr] public static readonly string XMLAttributeWidth = "width";
        [XMLAttr] public static readonly string XMLAttributeHeight = "height";
        [XMLAttr] public static readonly string XMLAttributeType = "type";
        /// <summary>
        /// ToXML treats a header that ends with this text as a placeholder and does not save it.
        /// </summary>
        public const string FieldNotFoundText = "(Field Not Found)";

        /// <summary>
        /// Shared static list of the ten extraction models on offer; the getter returns the same
        /// list instance every time, so an edit to it is seen by every caller.
        /// </summary>
        public static List<ExtractModel> AvailableModels { get; } = new()
        {
            ExtractModel.PurchaseOrder,
            ExtractModel.UsTaxW2,
            ExtractModel.Invoice,
            ExtractModel.Receipt,
            ExtractModel.IdentityDocument,
            ExtractModel.BankStatement,
            ExtractModel.PayStub,
            ExtractModel.PrebuiltDocument,
            ExtractModel.Check,
            ExtractModel.Layout
        };

        /// <summary>
        /// Both rectangles start equal to targetRectangle; Type, MatchFrequency and Editable keep
        /// their defaults until they are set.
        /// </summary>
        public Extraction(Snip target, RectangleF targetRectangle, Serializable parent, string guid = null, string header = null)
         : base(parent, guid)
        {
            this.Target = target;
            this.TargetRectangle = targetRectangle;
            this.SavedRectangle = targetRectangle;
            this.Header = header;
        }

        /// <summary>
        /// The current location of the extraction. This is where the result will be computed.
        /// </summary>
        public Snip Target { get; protected set; }

        /// <summary>
        /// This is the current boundaries of the extraction. This is used to compute the result.
        /// </summary>
        public RectangleF TargetRectangle { get; protected set; }

        /// <summary>
        /// This is the last computed result of the extraction.
        /// </summary>
        public FormExtractionResult LastResult { get; set; }

        public string Header { get; set; }

        /// <summary>
        /// The type defines an alias for the result of the extraction. E.g.: "Invoice number" is a type.
        /// The user may change this alias.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The confidence of original field style.
        /// </summary>
        public string Confidence { get; set; }

        /// <summary>
        /// The new Extraction Rectangle
        /// </summary>
        public RectangleF SavedRectangle { get; set; }


        public bool NotFoundInAllDocuments { get; set; }

        /// <summary>
        /// A flag to indicate whether the user can edit or resize the extraction rectangle.
        /// </summary>
        public bool Editable { get; set; }

        /// <inheritdoc />
        public override string[] XMLChildren => new[] { "snip", FormExtractionAnchor.GroupXMLName };

        public bool EditMode { get; set; }

        /// <summary>
        /// Stored in XML as its integer value; a missing attribute reads back as 1.
        /// </summary>
        public FormExtractionMatchFrequency MatchFrequency { get; set; }

        /// <summary>
        /// Target must be set before calling, since its FileName is read first. If it matches, the
        /// target is returned; otherwise the first extracted value whose snip belongs to fileName
        /// is returned. The result is null when there is no result, no values or no match.
        /// </summary>
        public Snip TryGetResultForDocument(string fileName)
        {
            if (this.Target.FileName == fileName)
            {
                return this.Target;
            }
            if (LastResult == null || LastResult.ExtractedValues == null || !LastResult.ExtractedValues.Any())
            {
                return null;
            }

            return LastResult.ExtractedValues.FirstOrDefault(ev => ev.Value.FileName == fileName)?.Value ?? null;
        }
        /// <summary>
        /// Writes the header, match frequency, SavedRectangle (not TargetRectangle) and type as
        /// attributes; Target, LastResult and anchors are not written by this method.
        /// </summary>
        public override XElement ToXML()
        {
            XElement e = new XElement(XMLName);

            if (this.Header is not null)
            {
                // For example, "Total (Field Not Found)" is written as null, which removes the
                // attribute; an empty header is skipped. Both cases read back as a null Header.
                if(this.Header.EndsWith(FieldNotFoundText))
                    e.SetAttributeValue(XMLAttributeHeader, (string)null);
                else if (!string.IsNullOrEmpty(this.Header))
                    e.SetAttributeValue(XMLAttributeHeader, this.Header);                
            }
            
            e.SetAttributeValue(XMLAttributeMatchFrequency, (int)this.MatchFrequency);

            // XAttribute formats floats culture-invariantly, which matches the InvariantCulture
            // parse on load.
            var rectangleToSave = this.SavedRectangle;
            e.SetAttributeValue(XMLAttributeX, rectangleToSave.X);
            e.SetAttributeValue(XMLAttributeY, rectangleToSave.Y);
            e.SetAttributeValue(XMLAttributeWidth, rectangleToSave.Width);
            e.SetAttributeValue(XMLAttributeHeight, rectangleToSave.Height);

            // A null Type removes the attribute rather than writing an empty one.
            e.SetAttributeValue(XMLAttributeType, this.Type);

            return e;
        }

        /// <summary>
        /// Moves only the working target; SavedRectangle keeps its value, so ToXML still writes the
        /// earlier rectangle.
        /// </summary>
        public void SetTarget(Snip targetSnip, RectangleF targetRectangle)
        {
            this.Target = targetSnip;
            this.TargetRectangle = targetRectangle;
        }
        /// <summary>
        /// Use this when the new rectangle should also be persisted; both rectangles become
        /// toBeSaved.
        /// </summary>
        public void ChangeSavingRectangle(RectangleF toBeSaved)
        {
            TargetRectangle = toBeSaved;
            SavedRectangle = toBeSaved;
        }

        /// <summary>
        /// MemberwiseClone copies references, so the clone shares Target and LastResult with the
        /// original.
        /// </summary>
        public object ShallowClone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Reports the working rectangle, not the one that is saved.
        /// </summary>
        public RectangleF ToRectangleF()
        {
            return this.TargetRectangle;
        }

        protected static Extraction DeserializeExtraction(XElement extractionElementItem, GroupNode<Extraction> extractionsGroupNode)
        {
            string headerAttr = extractionElementItem.Attribute(XMLAttributeHeader)?.Value;
            // A missing coordinate becomes -1, so an element without x gives X = -1; a value that
            // is present but not numeric makes float.Parse throw.
            float x = float.Parse(extractionElementItem.Attribute(XMLAttributeX)?.Value ?? "-1", CultureInfo.InvariantCulture);
            float y = float.Parse(extractionElementItem.Attribute(XMLAttributeY)?.Value ?? "-1", CultureInfo.InvariantCulture);
            float width = float.Parse(extractionElementItem.Attribute(XMLAttributeWidth)?.Value ?? "-1", CultureInfo.InvariantCulture);
            float height = float.Parse(extractionElementItem.Attribute(XMLAttributeHeight)?.Value ?? "-1", CultureInfo.InvariantCulture);

            // Target is null and the parent is the group node; both rectangles take the parsed
            // values.
            var extraction = new Extraction(null, new RectangleF(x, y, width, height), extractionsGroupNode)
            {
                Header = headerAttr
            };
            
            // A missing frequency is read as "1". int.Parse throws on non-numeric text, and any
            // integer is cast to the enum without a range check.
            var oldValue = extractionElementItem.Attribute(XMLAttributeMatchFrequency)?.Value ?? "1";
            var converted = int.Parse(oldValue);
            extraction.MatchFrequency = (FormExtractionMatchFrequency)converted;

            var type = extractionElementItem.Attribute(XMLAttributeType)?.Value;
            extraction.Type = type ?? null;
            return extraction;
        }
    }
}
