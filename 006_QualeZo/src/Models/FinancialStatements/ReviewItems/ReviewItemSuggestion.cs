/*
 * Represents a review suggestion: a review item that starts marked as an original suggestion and
 * adds a HasBeenFiltered flag that raises a change event when it flips. ToXML writes the base
 * properties plus that flag. FromXMLGroup reads a group element back into a GroupNode, parsing
 * each child's attributes, its target snip through PribevioMigrationHelper, and its context items.
 * Previous-year consistency items are also resolved against the prior-year document. A child that
 * throws is logged and skipped, so one bad element does not stop the rest.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.Serialization.Xml;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.Migration;

namespace QualeZo.Models.FinancialStatements.ReviewItems
{
    public class ReviewItemSuggestion : ReviewItem
    {
        public static readonly string XMLName = "review-item-suggestion";
        public static readonly string GroupXMLName = "review-suggestions";
        public static readonly string GroupXMLNameRemoved = "removed-review-item-suggestions";
        public static readonly string GroupXMLNameNonTransferable = "non-transferable-review-item-suggestions";
        [XMLAttr]
        public static readonly string XMLAttributeHasBeenFiltered = "hasBeenFiltered";

        private bool hasBeenFiltered;

        public ReviewItemSuggestion(ReviewType type, decimal amount, ReviewSnip target, ReviewStatus status, Serializable parent, IDocument document, String guid = null, ReviewOrientation orientation = ReviewOrientation.Up)
            : base(type, amount, target, status, parent, document, guid, orientation)
        {
            // Every suggestion starts as an original suggestion; FromXMLGroup may overwrite this
            // from the saved attribute.
            this.OriginalSuggestion = true;
        }

        public override string[] XMLChildren
        {
            get
            {
                return new string[] { "snip", ReviewContextItem.GroupXMLName };
            }
        }

        public bool HasBeenFiltered
        {
            get
            {
                return hasBeenFiltered;
            }
            set
            {
                // Only a real change is stored and reported, and the event fires only while
                // fireEvents is set, so assigning the same value twice raises nothing.
                if (this.hasBeenFiltered != value)
                {
                    this.hasBeenFiltered = value;

                    if (this.fireEvents)
                    {
                        this.OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, new string[] { "HasBeenFiltered" }));
                    }
                }

            }
        }

        /// <summary>
        /// Writes the flag as "True" or "False", which bool.TryParse reads back in FromXMLGroup.
        /// </summary>
        public override XElement ToXML()
        {
            XElement e = new XElement(XMLName);
            this.SerializeBaseProperties(e);
            e.SetAttributeValue(XMLAttributeHasBeenFiltered, this.HasBeenFiltered.ToString());
            return e;
        }

        public static GroupNode<ReviewItemSuggestion> FromXMLGroup(IDocument document, IDocument pyDocument, Serializable parent, XElement reviewElement, string groupName)
        {
            GroupNode<ReviewItemSuggestion> result = new GroupNode<ReviewItemSuggestion>(groupName, ReviewItemSuggestion.XMLName, parent, null);

            // Deserialize all suggestions
            if (reviewElement != null)
            {
                // new Guid throws on a malformed value, and this happens outside the per-item try,
                // so the whole group load fails.
                string groupGuid = reviewElement?.Attribute("guid")?.Value;
                if (groupGuid != null)
                {
                    result.Guid = new Guid(groupGuid);
                }
                // Each child is handled inside its own try, so a failure is logged and the loop
                // moves on to the next child.
                foreach (var suggestionElement in reviewElement.Elements())
                {
                    try
                    {
                        string typeString = suggestionElement.Attribute(XMLAttributeType)?.Value;
                        string oriString = suggestionElement.Attribute(XMLAttributeOrientation)?.Value;
                        string statusString = suggestionElement.Attribute(XMLAttributeStatus)?.Value;
                        string indexString = suggestionElement.Attribute(XMLAttributeIndex)?.Value;
                        string customText = suggestionElement.Attribute(XMLAttributeCustomText)?.Value;
                        string notes = suggestionElement.Attribute(XMLAttributeNotes)?.Value;

                        // Children lacking a type or status attribute are skipped without logging.
                        if (typeString != null && statusString != null)
                        {
                            // Type and orientation use Enum.Parse, which throws on a missing or
                            // unknown name and sends the item to the catch. Status uses TryParse,
                            // so an unknown status becomes the default ReviewStatus.
                            ReviewType type = (ReviewType)Enum.Parse(typeof(ReviewType), typeString);
                            Enum.TryParse(statusString, out ReviewStatus status);
                            ReviewOrientation orientation = (ReviewOrientation)Enum.Parse(typeof(ReviewOrientation), oriString);
                            string guid = suggestionElement.Attribute("guid")?.Value;

                            // Amount 0, a null target and a null document are passed here. The
                            // parent is the group being built, and SetTarget later attaches the
                            // target and document when a snip child exists.
                            var re = new ReviewItemSuggestion(type, 0, null, status, result, null, guid, orientation);
                            // When the base properties cannot be read, the item is dropped without
                            // logging.
                            if (!SingleTickmark.DeserializeBaseProperties(suggestionElement, re))
                            {
                                continue;
                            }

                            re.Comment = suggestionElement.Attribute(XMLAttributeComment)?.Value?.ToString();

                            // The optional boolean attributes override values only when they
                            // parse; a missing or malformed value keeps the existing one, so
                            // OriginalSuggestion stays true.
                            if (bool.TryParse(suggestionElement.Attribute(XMLAttributeOriginalSuggestion)?.Value, out bool tmpOriginalSuggestion))
                            {
                                re.OriginalSuggestion = tmpOriginalSuggestion;
                            }

                            if (bool.TryParse(suggestionElement.Attribute(XMLAttributeResolved)?.Value, out bool tmpResolved))
                            {
                                re.Resolved = tmpResolved;
                            }

                            if (bool.TryParse(suggestionElement.Attribute(XMLAttributeNotTransferred)?.Value, out bool tmpNotTransferred))
                            {
                                re.NotTransferred = tmpNotTransferred;
                            }

                            string originalStatus = suggestionElement.Attribute(XMLAttributeOriginalStatus)?.Value;
                            if (originalStatus != null)
                            {
                                re.OriginalStatus = (ReviewStatus)Enum.Parse(typeof(ReviewStatus), originalStatus);
                            }

                            // Without a snip child the suggestion keeps a null target.
                            XElement targetSnipElement = XmlSerializationHelpers.GetElementByName(suggestionElement, "snip", "http://ixdelia");
                            if (targetSnipElement != null)
                            {
                                ReviewSnip targetSnip = PribevioMigrationHelper.DeserializeReviewSnip(targetSnipElement, document);
                                re.SetTarget(targetSnip, document);
                            }

                            // Setting the flag here may raise a change event if events are enabled
                            // at this point.
                            if (bool.TryParse(suggestionElement.Attribute(ReviewItemSuggestion.XMLAttributeHasBeenFiltered)?.Value, out bool tmpHasBeenFiltered))
                            {
                                re.HasBeenFiltered = tmpHasBeenFiltered;
                            }

                            XElement contextItemsElement = XmlSerializationHelpers.GetElementByName(suggestionElement, ReviewContextItem.GroupXMLName, "http://ixdelia");

                            // Only previous-year consistency suggestions pass the prior-year
                            // document to their context items; all others pass null.
                            if (re.Type == ReviewType.PreviousYearConsistency)
                            {
                                re.ContextItems = ReviewContextItem.FromXMLGroup(re, contextItemsElement, document, pyDocument);
                            }
                            else
                            {
                                re.ContextItems = ReviewContextItem.FromXMLGroup(re, contextItemsElement, document, null);
                            }

                            // A non-numeric index makes int.Parse throw, and the whole suggestion
                            // is skipped through the catch.
                            if (indexString != null)
                            {
                                re.Index = int.Parse(indexString);
                            }

                            if (customText != null)
                            {
                                re.CustomText = customText;
                            }

                            // Notes are a comma-separated list of integers; for example, "3,7,12"
                            // becomes [3, 7, 12]. An empty string or any non-integer part throws,
                            // and the item is dropped.
                            if (notes != null)
                            {
                                re.Notes = notes.Split(',').Select(i => int.Parse(i)).ToArray();
                            }

                            result.Add(re);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Logs the full element XML with the exception and continues with the next
                        // child.
                        CoreGlobals.Logger.Error("DeserializeReview: Exception for xml " + suggestionElement?.ToString(), exc);
                    }
                }
            }
            return result;
        }
    }
}
