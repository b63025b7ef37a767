/*
 * An Extraction that carries a group of anchors, serialized under the anchors group name.
 * FromXMLGroup rebuilds each extraction through the base deserializer, copies its type, match
 * frequency and header onto a new anchored instance, and attaches anchors read by
 * FormExtractionAnchor.FromXMLGroup. Instances without anchors are removed from serialization on
 * load and skipped on save.
 */
using System;
using System.Xml.Linq;
using IxdeLia.Serialization.Xml;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Interfaces;

namespace QualeZo.Models.Extraction.Form
{
    public class AnchoredExtraction : Extraction
    {
        public GroupNode<FormExtractionAnchor> Anchors { get; set; }

        public AnchoredExtraction(Snip target, System.Drawing.RectangleF targetRectangle, Serializable parent, string guid = null) :
            base(target, targetRectangle, parent, guid)
        {
            Anchors = new GroupNode<FormExtractionAnchor>(FormExtractionAnchor.GroupXMLName, FormExtractionAnchor.XMLName, this);
        }

        /// <summary>
        /// An extraction with no anchors is left out of the saved output.
        /// </summary>
        public override bool ShouldSkipSerialization()
        {
            return Anchors.Count == 0;
        }

        public static GroupNode<Extraction> FromXMLGroup(Serializable parent, XElement extractionsElement)
        {
            var extractions = new GroupNode<Extraction>(GroupXMLName, XMLName, parent);
            if (extractionsElement != null)
            {
                foreach (var extractionElement in extractionsElement.Elements())
                {
                    // A failure in one element is logged and skips only that element; the loop
                    // goes on with the rest.
                    try
                    {
                        var extraction = DeserializeExtraction(extractionElement, extractions);
                        // Only Target, TargetRectangle, Type, MatchFrequency and Header are
                        // carried over from the base deserialization.
                        var anchoredExterction = new AnchoredExtraction(extraction.Target, extraction.TargetRectangle, extractions);
                        anchoredExterction.Type = extraction.Type;
                        anchoredExterction.MatchFrequency = extraction.MatchFrequency;
                        anchoredExterction.Header = extraction.Header;

                        var anchorsElement = XmlSerializationHelpers.GetElementByName(extractionElement, FormExtractionAnchor.GroupXMLName);
                        anchoredExterction.Anchors = FormExtractionAnchor.FromXMLGroup(anchoredExterction, anchorsElement);
                        // Extractions whose XML yields no anchors are not added, and are removed
                        // from serialization.
                        if (anchoredExterction.Anchors.Count != 0)
                        {
                            extractions.Add(anchoredExterction);
                        }
                        else
                        {
                            CoreGlobals.Logger?.Debug("AnchoredExtraction->FromXMLGroup Extraction without Anchors, deleting from serialization...");
                            anchoredExterction.RemoveFromSerialization();
                        }
                    }
                    catch (Exception e)
                    {
                        CoreGlobals.Logger.Error("DeserializeExtractions: Exception for xml " + extractionElement, e);
                    }
                }
            }
            return extractions;
        }

        /// <summary>
        /// Requires equal counts and, for each anchor here, some anchor in other whose Target
        /// overlaps at the 0.99 setting. Matching is not one-to-one: two anchors here may match the
        /// same anchor there.
        /// </summary>
        public bool AnchorsIdentical(AnchoredExtraction other)
        {
            if(Anchors.Count != other.Anchors.Count)
            {
                return false;
            }

            foreach(var anchor in Anchors)
            {
                bool foundMatch = false;
                foreach(var anchorOther in other.Anchors)
                {
                    if(anchorOther.Target.OverlapsSnip(anchor.Target, 0.99, false))
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if(!foundMatch)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
