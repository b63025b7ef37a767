/*
 * Models a review annotation placed on a document: a typed, amounted target snip with a status, a
 * comment and a group of context items it is checked against. Construction either builds a fresh
 * item, copies one onto other documents, or rebuilds items from XML via FromXMLGroup, which relies
 * on the protected ContextItems setter to attach loaded context items. Status changes are pushed
 * down to every context item, while comment and context-item edits raise TickmarkChanged so
 * listeners refresh. Default comments and descriptions are built from the amounts, context sums
 * and Notes, and SerializeBaseProperties writes the attributes that FromXMLGroup reads back.
 */
using IxdeLia.Serialization.Xml;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.Migration;
using QualeZo.Resources;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace QualeZo.Models
{
    public class ReviewItem : SingleTickmark
    {
        public static readonly string XMLName = "review-item";
        public static readonly string GroupXMLName = "review";
        public static readonly string GroupXMLNameRemoved = "removed-review-items";
        public static readonly string GroupXMLNameNonTransferable = "non-transferable-review-items";

        [XMLAttr]
        public static readonly string XMLAttributeType = "type";

        [XMLAttr]
        public static readonly string XMLAttributeOriginalSuggestion = "originalSuggestion";

        [XMLAttr]
        public static readonly string XMLAttributeResolved = "resolved";

        [XMLAttr]
        public static readonly string XMLAttributeNotTransferred = "notTransferred";

        [XMLAttr]
        public static readonly string XMLAttributeOriginalStatus = "originalStatus";

        [XMLAttr]
        public static readonly string XMLAttributeOrientation = "orientation";

        [XMLAttr]
        public static readonly string XMLAttributeStatus = "status";

        [XMLAttr]
        public static readonly string XMLAttributeComment = "comment";

        [XMLAttr]
        public static readonly string XMLAttributeIndex = "index";

        [XMLAttr]
        public static readonly string XMLAttributeCustomText = "text";

        [XMLAttr]
        public static readonly string XMLAttributeNotes = "notes";

        /// <summary>
        /// Owned group of context items; each one is bound to this item through SetProperties when
        /// added or when the group is replaced.
        /// </summary>
        private GroupNode<ReviewContextItem> contextItems;

        /// <summary>
        /// Backing field for Comment; written directly here so the setter's change event only fires
        /// for real edits.
        /// </summary>
        private string comment;

        public GroupNode<ReviewContextItem> ContextItems
        {
            get
            {
                return contextItems;
            }
            // Replacing the group rebinds every item in it to this review item, so loaded groups
            // need no separate attach step.
            protected set
            {
                if (contextItems != value)
                {
                    contextItems = value;
                    foreach (var item in contextItems)
                    {
                        item.SetProperties(this);
                    }
                }
            }
        }

        public virtual string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                // Unchanged values return early, so setting the same comment twice raises no
                // TickmarkChanged.
                if (comment != value)
                {
                    comment = value;
                    if (fireEvents)
                    {
                        OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, new[] { "Comment" }));
                    }
                }
            }
        }

        public bool Selected { get; set; }

        public bool ContextItemChanged { get; set; }

        public override ReviewStatus Status
        {
            get
            {
                return status;
            }
            // Writes the base status and copies it to every context item, keeping them in step;
            // unlike Comment it raises no change event. ContextItems can still be null here while
            // a constructor runs, hence the check.
            set
            {
                status = value;
                if (ContextItems != null)
                {
                    foreach (var item in ContextItems)
                    {
                        item.Status = value;
                    }
                }
            }
        }

        public bool OriginalSuggestion { get; set; }

        public bool Resolved { get; set; }

        public bool NotTransferred { get; set; }

        public ReviewStatus OriginalStatus { get; set; }

        /// <summary>
        /// Only mathematical-accuracy items have a deviation: the target amount minus the sum of
        /// the context amounts, e.g. 100 − (60 + 30) = 10. Every other type reports zero.
        /// </summary>
        public decimal Deviation
        {
            get
            {
                if (Type == ReviewType.MathematicalAccuracy)
                {
                    return Amount - ContextItems.Sum(ci => ci.Amount);
                }

                return decimal.Zero;
            }
        }

        public int[] Notes { get; set; }

        /// <summary>
        /// Child element names: the target snip and the context-item group.
        /// </summary>
        public override string[] XMLChildren
        {
            get
            {
                return new string[] { "snip", ReviewContextItem.GroupXMLName };
            }
        }

        /// <summary>
        /// Builds a new item; target and document may be null, as FromXMLGroup does, with the real
        /// target set afterwards. OriginalStatus starts equal to the given status.
        /// </summary>
        public ReviewItem(ReviewType type, decimal amount, ReviewSnip target, ReviewStatus status, Serializable parent,
            IDocument document, string guid = null, ReviewOrientation orientation = ReviewOrientation.Up) : base(parent, guid)
        {
            this.Type = type;
            this.Amount = amount;
            this.Status = status;
            this.OriginalStatus = status;
            this.SetTarget(target, document);
            this.Orientation = orientation;

            // Created last, so the Status assignment above sees no context items yet.
            ContextItems = new GroupNode<ReviewContextItem>(ReviewContextItem.GroupXMLName, ReviewContextItem.XMLName, this);
        }

        /// <summary>
        /// Copies an item onto another document pair: the target is re-anchored in document and
        /// every context item is re-created against contextDocument. The copy gets a new guid
        /// because null is passed to the base.
        /// </summary>
        public ReviewItem(ReviewItem item, IDocument document, IDocument contextDocument, Serializable parent,
            ReviewOrientation orientation = ReviewOrientation.None)
            : base(parent, null)
        {
            this.Type = item.Type;
            this.Amount = item.Amount;
            this.Status = item.Status;
            this.OriginalStatus = item.OriginalStatus;
            this.OriginalSuggestion = item.OriginalSuggestion;
            this.Orientation = orientation;
            this.Notes = item.Notes;

            // Clones the snip so the copy never shares a target with the source; Angle is
            // reassigned explicitly after cloning.
            ReviewSnip newTarget = (ReviewSnip)item.Target.Clone();
            newTarget.Angle = item.Target.Angle;

            SetTarget(newTarget, document);
            this.TargetLocation = item.TargetLocation;

            ContextItems = new GroupNode<ReviewContextItem>(ReviewContextItem.GroupXMLName, ReviewContextItem.XMLName, this);
            Comment = item.Comment;

            // Internal-consistency context items are rebuilt from their index value, all other
            // types from their amount. Each add raises a change event and skips targets at a
            // location already present.
            foreach (var contextItem in item.ContextItems)
            {
                if (item.Type == ReviewType.InternalConsistency)
                {
                    AddContextItem(new ReviewContextItem((ReviewSnip)contextItem.Target.Clone(), contextItem.IndexValue,
                        contextItem.FileName, contextDocument), true);
                }
                else
                {
                    AddContextItem(new ReviewContextItem((ReviewSnip)contextItem.Target.Clone(), contextItem.Amount,
                        contextItem.FileName, contextDocument), true);
                }
            }
            // With the default None this recomputes the orientation from the copied context
            // positions; any other value is forced as is.
            ReviewItemExtensions.TrySetOrientation(this, orientation);
        }

        /// <summary>
        /// Adds silently item by item and raises one combined change event at the end, even when
        /// every item was a duplicate.
        /// </summary>
        public void AddContextItems(IEnumerable<ReviewContextItem> contextItems)
        {
            foreach (var contextItem in contextItems)
            {
                AddContextItem(contextItem, false);
            }
            OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, new[] { "ContextItems" }));
        }

        public void AddContextItem(ReviewContextItem contextItem, bool fireChangedEvent = true)
        {
            // Duplicates are decided by target location, not identity: an item whose target sits
            // where an existing one does is not added.
            if (!ContextItems.Any(ci => contextItem.Target.EqualsLocation(ci.Target)))
            {
                ContextItems.Add(contextItem);
                contextItem.SetProperties(this);
            }

            // The event is raised whenever requested, whether or not the item was actually added.
            if (fireChangedEvent)
            {
                OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, new[] { "ContextItems" }));
            }
        }

        public void RemoveContextItem(ReviewContextItem contextItem)
        {
            ContextItems.Remove(contextItem);
        }

        public void RemoveAllContextItems()
        {
            ContextItems.Clear();
            OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, new[] { "ContextItems" }));
        }

        /// <summary>
        /// Gets default comment for declined review items
        /// </summary>
        /// <param name="getCommentAsDeclined">Forces the comment to be returned as if the item was declined</param>
        public string GetDefaultComment(bool getCommentAsDeclined = false)
        {
            if (Status == ReviewStatus.Declined || getCommentAsDeclined)
            {
                return GetCommentForStatus(ReviewStatus.Declined);
            }
            else
            {
                return GetCommentForStatus(ReviewStatus.Accepted);
            }
        }

        /// <summary>
        /// Only the Declined status has a default text; for Accepted or any other status the result
        /// is null, and unknown types also give null. For example, a declined mathematical-accuracy
        /// item with amount 100 and context amounts 60 and 30 formats the template with 100 and 90.
        /// </summary>
        public string GetCommentForStatus(ReviewStatus status)
        {
            if (status == ReviewStatus.Declined)
            {
                switch (Type)
                {
                    case ReviewType.MathematicalAccuracy:
                        var sum = ContextItems.Sum(contextItem => contextItem.Amount);
                        return string.Format(PRIBEVIOResources.MA_DefaultComment, Amount.FormatDecimalForUI(), sum.FormatDecimalForUI());
                    case ReviewType.InternalConsistency:
                        return AddICNotesToComment(string.Format(PRIBEVIOResources.IC_DefaultComment, Amount.FormatDecimalForUI()));
                    case ReviewType.PreviousYearConsistency:
                        return string.Format(PRIBEVIOResources.PY_DefaultDescription, Amount.FormatDecimalForUI());
                    default:
                        return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Appends the note numbers as a readable list. Notes [4] gives "text 4"; [2, 9] gives
        /// "text 2 or 9"; [3, 5, 7] gives "text 3, 5 or 7". Null or empty Notes leave the text
        /// unchanged.
        /// </summary>
        private string AddICNotesToComment(string comment)
        {
            StringBuilder builder = new StringBuilder(comment);
            if (Notes == null || Notes.Length == 0)
            {
                return builder.ToString();
            }
            if (Notes.Length == 1)
            {
                builder.Append(string.Format(" {0}", Notes[0]));

                return builder.ToString();
            }

            for (int i = 0; i < Notes.Length; i++)
            {
                if (i == Notes.Length - 1)
                {
                    // Drops the trailing comma left by the previous note before appending the
                    // final "or" entry.
                    builder.Remove(builder.Length - 1, 1);
                    builder.Append(string.Format(" or {0}", Notes[i]));
                }
                else
                {
                    builder.Append(string.Format(" {0},", Notes[i]));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Type-specific description text, independent of Status; the mathematical-accuracy form
        /// shows the sum of the context amounts.
        /// </summary>
        public string GetIncorrectDescription()
        {
            switch (Type)
            {
                case ReviewType.MathematicalAccuracy:
                    var sum = ContextItems.Sum(contextItem => contextItem.Amount);
                    return string.Format(PRIBEVIOResources.MA_DefaultDescription, sum.FormatDecimalForUI());
                case ReviewType.InternalConsistency:
                    return AddICNotesToComment(PRIBEVIOResources.IC_DefaultDescription);
                case ReviewType.PreviousYearConsistency:
                    return PRIBEVIOResources.PY_DefaultDescription;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Does a culture invariant check on the comment to see if its the same as the default value
        /// </summary>
        public bool MatchesDefaultCommentCultureInvariant(bool matchAsDeclined = false)
        {
            return StringIsDefaultComment(Comment, matchAsDeclined);
        }
        /// <summary>
        /// An empty or null input counts as default only when the default comment is itself null or
        /// empty, which is the case for every item that is not declined unless matchAsDeclined is
        /// set.
        /// </summary>
        public bool StringIsDefaultComment(string stringToCheck, bool matchAsDeclined = false)
        {
            if (string.IsNullOrEmpty(stringToCheck))
            {
                //return true if the default comment is null
                return string.IsNullOrEmpty(GetDefaultComment(matchAsDeclined));
            }
            //replace commas and periods with spaces for a better comparison
            var formattedDefaultComment = GetDefaultComment(matchAsDeclined)?.Replace(',', ' ')?.Replace('.', ' ');
            // Commas and periods become spaces on both sides, so amounts formatted with swapped
            // separators still compare equal, e.g. "1,000.50" and "1.000,50" both become "1 000
            // 50".
            var formattedStringToCheck = stringToCheck.Replace(',', ' ').Replace('.', ' ');

            //we only replaced punctuation, string manipulation will not hit localization rules
            //so we do not have to do a case insensitive string comparison
            return formattedDefaultComment == formattedStringToCheck;
        }

        public override XElement ToXML()
        {
            XElement reviewElement = new XElement(XMLName);
            SerializeBaseProperties(reviewElement);
            return reviewElement;
        }

        protected override void SerializeBaseProperties(XElement element)
        {
            // Base attributes first; the ones below are written on top of the same element.
            base.SerializeBaseProperties(element);

            element.SetAttributeValue(XMLAttributeStatus, Status.ToString());
            element.SetAttributeValue(XMLAttributeType, Type.ToString());
            element.SetAttributeValue(XMLAttributeOrientation, Orientation.ToString());
            element.SetAttributeValue(XMLAttributeOriginalSuggestion, OriginalSuggestion.ToString());
            element.SetAttributeValue(XMLAttributeResolved, Resolved.ToString());
            element.SetAttributeValue(XMLAttributeNotTransferred, NotTransferred.ToString());
            element.SetAttributeValue(XMLAttributeOriginalStatus, OriginalStatus.ToString());

            if (!string.IsNullOrEmpty(CustomText))
            {
                element.SetAttributeValue(XMLAttributeCustomText, CustomText);
            }

            // Notes are written comma-joined, e.g. "3,5,7", which is the exact form FromXMLGroup
            // splits back into integers.
            if (Notes != null && Notes.Length != 0)
            {
                element.SetAttributeValue(XMLAttributeNotes, string.Join(",", Notes));
            }

            // The index attribute is kept only for internal-consistency items that are accepted or
            // declined; other items are reloaded without an index.
            if (Type == ReviewType.InternalConsistency && (Status == ReviewStatus.Accepted || Status == ReviewStatus.Declined))
            {
                element.SetAttributeValue(XMLAttributeIndex, Index.ToString());
            }

            if (!string.IsNullOrEmpty(Comment))
            {
                element.SetAttributeValue(XMLAttributeComment, Comment.ToString());
            }
        }

        /// <summary>
        /// Rebuilds a group from XML, keeping the group guid when present. Each child element is
        /// parsed on its own inside a try block, so one malformed item is logged and dropped
        /// without stopping the rest. Elements missing type or status, or failing
        /// DeserializeBaseProperties, are silently skipped.
        /// </summary>
        public static GroupNode<ReviewItem> FromXMLGroup(IDocument document, IDocument pyDocument, Serializable parent,
            XElement reviewElement, string groupName)
        {
            GroupNode<ReviewItem> newGroup = new GroupNode<ReviewItem>(groupName, ReviewItem.XMLName, parent);

            if (reviewElement != null)
            {
                string guid = reviewElement?.Attribute("guid")?.Value;
                if (guid != null)
                {
                    newGroup.Guid = System.Guid.Parse(guid);
                }

                foreach (XElement review in reviewElement.Elements())
                {
                    try
                    {
                        string type = review.Attribute(ReviewItem.XMLAttributeType)?.Value;
                        string orientation = review.Attribute(ReviewItem.XMLAttributeOrientation)?.Value;
                        string status = review.Attribute(ReviewItem.XMLAttributeStatus)?.Value;
                        string index = review.Attribute(ReviewItem.XMLAttributeIndex)?.Value;
                        string customText = review.Attribute(ReviewItem.XMLAttributeCustomText)?.Value;
                        string notes = review.Attribute(ReviewItem.XMLAttributeNotes)?.Value;

                        if (type != null && status != null)
                        {
                            ReviewType reviewType = (ReviewType)Enum.Parse(typeof(ReviewType), type);

                            //brute force renames to handle legacy data
                            if (status.EndsWith("Alt"))
                            {
                                status = status.Substring(0, status.Length - 3);
                                if (reviewType == ReviewType.MathematicalAccuracy)
                                {
                                    orientation = ReviewOrientation.Up.ToString();
                                }
                            }
                            if (status.StartsWith("Free"))
                            {
                                status = status.Substring(4);
                            }

                            if (status.Contains("Highlight"))
                            {
                                status = ReviewStatus.Declined.ToString();
                            }

                            // Missing orientation defaults to Up for mathematical accuracy and
                            // None for other types.
                            if (orientation == null)
                            {
                                orientation = (reviewType == ReviewType.MathematicalAccuracy ? ReviewOrientation.Up : ReviewOrientation.None).ToString();
                            }

                            ReviewStatus jabString;
                            // A status that still fails to parse is not rejected; the item gets
                            // the default ReviewStatus value.
                            Enum.TryParse(status, out jabString);

                            ReviewOrientation ro = (ReviewOrientation)Enum.Parse(typeof(ReviewOrientation), orientation);

                            var reviewItemGuidString = review.Attribute("guid")?.Value;

                            // Created without target or document; SetTarget below supplies the
                            // snip once the base properties have loaded.
                            ReviewItem reviewItem = new ReviewItem(reviewType, decimal.Zero, null, jabString, newGroup,
                                null, reviewItemGuidString, ro);

                            if (DeserializeBaseProperties(review, reviewItem))
                            {
                                reviewItem.Comment = review.Attribute(ReviewItem.XMLAttributeComment)?.Value?.ToString();

                                if (bool.TryParse(review.Attribute(ReviewItem.XMLAttributeOriginalSuggestion)?.Value, out bool suggestion))
                                {
                                    reviewItem.OriginalSuggestion = suggestion;
                                }

                                if (bool.TryParse(review.Attribute(ReviewItem.XMLAttributeResolved)?.Value, out bool resolved))
                                {
                                    reviewItem.Resolved = resolved;
                                }

                                if (bool.TryParse(review.Attribute(ReviewItem.XMLAttributeNotTransferred)?.Value, out bool notTransferred))
                                {
                                    reviewItem.NotTransferred = notTransferred;
                                }

                                string originalStatus = review.Attribute(ReviewItem.XMLAttributeOriginalStatus)?.Value;
                                if (originalStatus != null)
                                {
                                    reviewItem.OriginalStatus = (ReviewStatus)Enum.Parse(typeof(ReviewStatus), originalStatus);
                                }

                                ReviewSnip snip = PribevioMigrationHelper.DeserializeReviewSnip(XmlSerializationHelpers.GetElementByName(review, "snip", "http://ixdelia"), document);
                                reviewItem.SetTarget(snip, document);

                                XElement contextItemElement = XmlSerializationHelpers.GetElementByName(review, ReviewContextItem.GroupXMLName, "http://ixdelia");

                                // Only previous-year consistency items resolve their context items
                                // against the previous-year document.
                                if (reviewType == ReviewType.PreviousYearConsistency)
                                {
                                    reviewItem.ContextItems = ReviewContextItem.FromXMLGroup(reviewItem, contextItemElement, document, pyDocument);
                                }
                                else
                                {
                                    reviewItem.ContextItems = ReviewContextItem.FromXMLGroup(reviewItem, contextItemElement, document);
                                }

                                if (index != null)
                                {
                                    reviewItem.Index = int.Parse(index);
                                }

                                if (customText != null)
                                {
                                    reviewItem.CustomText = customText;
                                }

                                if (notes != null)
                                {
                                    // A non-numeric note entry throws here, and the catch below
                                    // drops the whole item.
                                    reviewItem.Notes = notes.Split(',').Select(i => int.Parse(i)).ToArray();
                                }

                                newGroup.Add(reviewItem);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CoreGlobals.Logger.Error("DeserializeReview: Exception for xml " + review, ex);
                    }
                }
            }
            return newGroup;
        }

        /// <summary>
        /// Serialization will ignore items with None as a status.
        /// These are temporary items and should not be serialized.
        /// </summary>
        public override bool ShouldSkipSerialization()
        {
            // None-status items are temporary, so they are left out of serialization.
            return this.Status == ReviewStatus.None;
        }

        /// <summary>
        /// did item came after other
        /// </summary>
        /// <param name="other"></param>
        public bool ComesAfter(ReviewItem other)
        {
            // Orders by page first, then by the top edge of the target on the same page; items on
            // the same page with equal tops do not come after each other.
            return PageNumber > other.PageNumber || (PageNumber == other.PageNumber && TargetLocation.Top > other.TargetLocation.Top);
        }
    }
}
