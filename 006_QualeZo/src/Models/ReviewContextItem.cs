/*
 * Models a review-context tickmark tied to a review item, together with its XML form. Each item
 * carries either an amount or an index value, an optional target snip, and a navigation-only flag
 * that stops it being drawn. FromXMLGroup reads a review-context element into a GroupNode and
 * copies type, status and index from the owning review item into each child.
 */
using System;
using System.Xml.Linq;
using QualeZo.Models.Documents;
using IxdeLia.Serialization.Xml;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Models.FinancialStatements.Migration;

namespace QualeZo.Models;

public class ReviewContextItem : SingleTickmark
{
    public override string[] XMLChildren => new[] { XMLElementName };
        
    public bool IsNavigationOnly { get; set; }
    public ReviewItem ReviewItem { get; set; }

    public static readonly string XMLName = "review-context-item";
    public static readonly string GroupXMLName = "review-context";
    public static readonly string XMLElementName = "snip";
    public static readonly string XMLGuid = "guid";

    [XMLAttr]
    public static readonly string XMLNavigationOnly = "navigation-only";  

    public ReviewContextItem(ReviewSnip? snip, decimal amount, string filename, IDocument? document, Serializable parent = null, string guid = null) : base(parent, guid)
    {
        Initialize(snip, filename, document);
        Amount = amount;
    }
        
    public ReviewContextItem(ReviewSnip? snip, string indexValue, string filename, IDocument? document, Serializable parent = null, string guid = null) : base(parent, guid)
    {
        Initialize(snip, filename, document);
        IndexValue = indexValue;
    }

    /// <summary>
    /// A snip needs a document to be set as the target. A null snip with a null document is
    /// allowed, and the XML reader relies on this when it builds placeholders.
    /// </summary>
    private void Initialize(ReviewSnip? snip, string filename, IDocument? document)
    {
        if (snip != null && document == null)
        {
            throw new ArgumentNullException(nameof(document));
        }
        SetTarget(snip, document);
        FileName = filename;
    }

    public void SetProperties(SingleTickmark reviewItem)
    {
        if (reviewItem == null)
        {
            throw new ArgumentNullException(nameof(reviewItem));
        }

        Type = reviewItem.Type;
        Status = reviewItem.Status;
        Index = reviewItem.Index;
    }

    /// <summary>
    /// Null when the parent chain is missing or the grandparent is not a ReviewItem.
    /// </summary>
    public ReviewItem? GetReviewItem()
    {
        return Parent?.Parent as ReviewItem;
    }

    public override XElement ToXML()
    {
        XElement element = new XElement(XMLName);
        SerializeBaseProperties(element);
        // bool.ToString writes "True" or "False", which bool.TryParse reads back without regard to
        // case.
        element.SetAttributeValue(XMLNavigationOnly, IsNavigationOnly.ToString());
        return element;
    }

    /// <summary>
    /// A null element gives an empty group that still carries the group and item element names.
    /// </summary>
    public static GroupNode<ReviewContextItem> FromXMLGroup(ReviewItem reviewItem, XElement reviewContextElement, IDocument document, IDocument? pyDocument = null)
    {
        GroupNode<ReviewContextItem> groupNode = new GroupNode<ReviewContextItem>(GroupXMLName, XMLName, reviewItem);

        if (reviewContextElement != null)
        {
            string guid = reviewContextElement
                ?.Attribute(XMLGuid)?.Value;
            if (guid != null)
            {
                // A malformed guid makes the Guid constructor throw here. This is outside the
                // per-child try, so the exception leaves the method.
                groupNode.Guid = new Guid(guid);
            }

            foreach (var reviewContextElementChild in reviewContextElement.Elements())
            {
                try
                {
                    string childGuid = reviewContextElementChild.Attribute(XMLGuid)?.Value;
                    // A placeholder with no snip, file or document; its fields are then filled
                    // from the XML.
                    ReviewContextItem reviewContextItem = new ReviewContextItem(null, 0, null, null, groupNode, childGuid);
                    // A child whose base properties fail to deserialize is left out of the group
                    // without a log entry.
                    if (DeserializeBaseProperties(reviewContextElementChild, reviewContextItem))
                    {
                        var snipElement = XmlSerializationHelpers.GetElementByName(reviewContextElementChild, XMLElementName);
                        if (snipElement != null)
                        {
                            // The previous-year document is used only for PreviousYearConsistency
                            // items, and only when one was passed; otherwise the current document
                            // is used.
                            bool shouldDeserializeAsPYSnip = reviewItem.Type == ReviewType.PreviousYearConsistency && pyDocument != null;
                            ReviewSnip target = PribevioMigrationHelper.DeserializeReviewSnip(snipElement, shouldDeserializeAsPYSnip ? pyDocument : document);
                            reviewContextItem.SetTarget(target, shouldDeserializeAsPYSnip ? pyDocument : document);
                        }
                        // A missing or unparsable attribute leaves the flag false.
                        if(bool.TryParse(reviewContextElementChild.Attribute(XMLNavigationOnly)?.Value, out bool navigateOnly))
                        {
                            reviewContextItem.IsNavigationOnly = navigateOnly;
                        }
                        // Runs after deserialization, so type, status and index come from the
                        // review item whatever the child's XML held.
                        reviewContextItem.SetProperties(reviewItem);
                        groupNode.Add(reviewContextItem);
                    }
                }
                catch (Exception ex)
                {
                    // A child that throws is logged and skipped, and the remaining children are
                    // still read.
                    CoreGlobals.Logger.Error("DeserializeReviewContext: Exception for xml " + reviewContextElementChild.ToString(), ex);
                }
            }
        }
        return groupNode;
    }

    public bool ShouldBeDrawn()
    {
        return !IsNavigationOnly;
    }
}
