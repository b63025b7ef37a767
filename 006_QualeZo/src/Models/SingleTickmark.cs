/*
 * Base for a single tickmark tied to one amount on one page. It keeps where the mark is drawn, the
 * snip it targets, its status and orientation, and reads and writes its core fields as XML
 * attributes. Changes to Status and Orientation raise TickmarkChanged while events are enabled.
 * Update applies a batch of changes with events off and can then raise one event listing every
 * changed property. SetTarget links the snip and derives file, page and a possibly rotated
 * TargetLocation, and FindIndexedLocation matches that target against amount or text indexes. Hit
 * tests compare rectangles against the drawn location shifted by TickmarkLocationOffset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Serialization.Xml.Attributes;
using QualeZo.Indexes;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.Drawing;
using QualeZo.Models.FinancialStatements.Enums;
using QualeZo.Utils;

namespace QualeZo.Models
{
    public abstract class SingleTickmark : Serializable, ITickmark, IDrawableShape, IDrawable, IDrawableText, IDraggable
    {
        /// <summary>
        /// Attribute names used by SerializeBaseProperties and DeserializeBaseProperties. The draw
        /// attributes carry the offset.
        /// </summary>
        [XMLAttr] public static readonly string XMLAttributeAmount = "amount";
        [XMLAttr] public static readonly string XMLAttributeFilename = "filename";
        [XMLAttr] public static readonly string XMLAttributeTickmarkLocationOffsetLeft = "drawLeft";
        [XMLAttr] public static readonly string XMLAttributeTickmarkLocationOffsetTop = "drawTop";

        public event TickmarkChangedHandler TickmarkChanged;

        private string customText;
        private ReviewSnip target;
        
        /// <summary>
        /// Update clears this while its updator runs, and the Status and Orientation setters check
        /// it before raising TickmarkChanged.
        /// </summary>
        protected bool fireEvents = true;

        protected ReviewStatus status;
        private ReviewOrientation orientation;

        public string IndexValue { get; set; }
        public decimal Amount { get; set; }

        public ReviewType Type { get; set; }

        /// <summary>
        /// Assigning the current value is a no-op and raises no event.
        /// </summary>
        public virtual ReviewStatus Status
        {
            get => status;
            set
            {
                if (status == value)
                {
                    return;
                }

                status = value;
                if (fireEvents)
                    OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, new[] { nameof(Status) }));
            }
        }

        public ReviewOrientation Orientation
        {
            get => orientation;
            set
            {
                if (orientation == value)
                {
                    return;
                }

                orientation = value;
                if (fireEvents)
                    OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, new[] { nameof(Orientation) }));
            }
        }

        public ReviewSnip Target => target;

        public RectangleF TickmarkLocation { get; set; } = new RectangleF();

        public RectangleF TargetLocation { get; set; } = new RectangleF();

        public bool CustomTickmarkLocation { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Unlike Status and Orientation, a change here raises no TickmarkChanged event.
        /// </summary>
        public virtual string CustomText
        {
            get => customText;
            set
            {
                if (customText == value)
                {
                    return;
                }

                customText = value;
            }
        }

        public int PageNumber { get; set; }
        public string FileName { get; set; }

        public Shape Shape { get; set; }
        public RectangleF Coordinates { get; set; }
        public Color ColorBrush { get; set; }
        public string Text { get; set; }
        public Font Font { get; set; }

        /// <summary>
        /// Added to TickmarkLocation in ContainsRect and OverlapsMoreThan. It is written to XML
        /// only while CustomTickmarkLocation is set.
        /// </summary>
        public PointF TickmarkLocationOffset { get; set; } = new PointF(0, 0);

        protected SingleTickmark(Serializable parent, string guid = null) : base(parent, guid)
        {
        }

        /// <summary>
        /// Without a document, the target's rectangle is used as is. With a document of the same
        /// file, the rectangle goes through that page's rotation function. For a different file, or
        /// a page with no rotation data, TargetLocation keeps its previous value. A null target
        /// clears TargetLocation but leaves FileName and PageNumber unchanged.
        /// </summary>
        public void SetTarget(ReviewSnip newTarget, IDocument doc)
        {
            target = newTarget;

            if (newTarget != null)
            {
                FileName = newTarget.FileName;
                PageNumber = newTarget.PageNumber;

                if (doc == null)
                {
                    TargetLocation = target.ToRectangleF();
                }
                else if (newTarget.FileName == doc.FileName)
                {
                    var rotationData = doc.GetPageRotation(target.PageNumber);
                    if (rotationData != null)
                    {
                        var rotationFunction = rotationData.RotationFunction;
                        TargetLocation = rotationFunction(target.ToRectangleF());
                    }
                }
            }
            else
            {
                TargetLocation = new RectangleF();
            }
        }

        /// <summary>
        /// True when any of this tickmark's target locations also appears among the other's. The
        /// other's locations are fetched again for each candidate checked.
        /// </summary>
        public bool SameTargetAs(ITickmark other, IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex)
        {
            return GetTargetIndexedLocations(amountNoPartialsIndex).Any(loc => other.GetTargetIndexedLocations(amountNoPartialsIndex).Contains(loc));
        }

        /// <summary>
        /// Returns a one-element list whose element is null when FindIndexedLocation finds no
        /// match.
        /// </summary>
        public IEnumerable<IndexedLocation> GetTargetIndexedLocations(IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex)
        {
            return new List<IndexedLocation> {FindIndexedLocation(amountNoPartialsIndex)};
        }

        /// <summary>
        /// A mark on another page, or one whose location is still the default zero rectangle,
        /// contains nothing. Otherwise the rectangle must lie wholly inside the offset location.
        /// </summary>
        public bool ContainsRect(RectangleF rotatedRect, int rectPageNumber)
        {
            if (PageNumber != rectPageNumber || TickmarkLocation == new RectangleF())
            {
                return false;
            }

            var offsetTickmarkLocation = TickmarkLocation.OffsetCopy(TickmarkLocationOffset);
            return offsetTickmarkLocation.Contains(rotatedRect);
        }

        /// <summary>
        /// Both the vertical and the horizontal overlap must exceed the fraction, as measured by
        /// the RectangleFUtils helpers, so a strong overlap on one axis alone is not enough.
        /// </summary>
        public bool OverlapsMoreThan(RectangleF rotatedRect, float overlapFraction, int rectPageNumber)
        {
            if (PageNumber != rectPageNumber || TickmarkLocation == new RectangleF())
            {
                return false;
            }

            return RectangleFUtils.YOverlapMoreThan(rotatedRect, TickmarkLocation.OffsetCopy(TickmarkLocationOffset), overlapFraction)
                   && RectangleFUtils.XOverlapMoreThan(rotatedRect, TickmarkLocation.OffsetCopy(TickmarkLocationOffset), overlapFraction);
        }

        /// <summary>
        /// Gathers locations indexed under Amount and under -Amount, so a mark for 1250 also
        /// matches entries stored as -1250. The first location on the target's page and file whose
        /// OverlapsSnip check with 0.9 passes is returned. The result is null when there is no
        /// target or no match.
        /// </summary>
        public IndexedLocation FindIndexedLocation(IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex)
        {
            if (Target == null)
            {
                return null;
            }

            var shuffledIndexedLocations = amountNoPartialsIndex.TryGetValue(Amount, out var sameSignLocations)
                ? sameSignLocations
                : new List<IndexedLocation>();
            if (amountNoPartialsIndex.ContainsKey(-Amount))
            {
                // Concat with ToList builds a new list, so the dictionary's own list is never
                // modified.
                shuffledIndexedLocations = shuffledIndexedLocations.Concat(amountNoPartialsIndex[-Amount]).ToList();
            }

            return shuffledIndexedLocations
                .FirstOrDefault(indexedLocation =>
                    indexedLocation.PageNumber == Target.PageNumber && indexedLocation.Document.FileName == Target.FileName &&
                    indexedLocation.OverlapsSnip(Target, 0.9f, true));
        }

        /// <summary>
        /// First scans every amount-index entry, across all amounts, whose Text equals IndexValue,
        /// and returns the first that overlaps the target. Failing that, it tries the string index
        /// under IndexValue. Neither step filters by page or file name. With a null IndexValue both
        /// steps find nothing, and the result is null.
        /// </summary>
        public IndexedLocation FindIndexedLocation(IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex, IDictionary<string, List<IndexedLocation>> stringIndex)
        {
            var shuffledIndexedLocations = amountNoPartialsIndex.SelectMany(s => s.Value)
                .Where(i => IndexValue != null && i.Text == IndexValue).ToList();

            // Try to find the better candidate with amount matching overlap.
            if (shuffledIndexedLocations.Any())
            {
                var amountMatch = shuffledIndexedLocations
                    .FirstOrDefault(si => si.OverlapsSnip(Target, 0.9f, true));

                if (amountMatch != null)
                {
                    return amountMatch;
                }
            }

            if (IndexValue != null)
            {
                // A missed lookup overwrites the local list, which is not used again after this
                // point.
                if (stringIndex.TryGetValue(IndexValue, out shuffledIndexedLocations))
                {
                    var stringIndexMatch = shuffledIndexedLocations
                        .FirstOrDefault(si => si.OverlapsSnip(Target, 0.9f, true));

                    if (stringIndexMatch != null)
                    {
                        return stringIndexMatch;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Cycles Right to Up to Left to Down to Right. Each step goes through the Orientation
        /// setter, so it raises TickmarkChanged when events are on. Any other orientation value is
        /// left alone.
        /// </summary>
        public void RotateCounterClockwise()
        {
            if (orientation == ReviewOrientation.Right)
            {
                Orientation = ReviewOrientation.Up;
            }
            else if (orientation == ReviewOrientation.Down)
            {
                Orientation = ReviewOrientation.Right;
            }
            else if (orientation == ReviewOrientation.Left)
            {
                Orientation = ReviewOrientation.Down;
            }
            else if (orientation == ReviewOrientation.Up)
            {
                Orientation = ReviewOrientation.Left;
            }
        }

        protected virtual void OnTickmarkChanged(TickmarkChangedArgs args)
        {
            TickmarkChanged?.Invoke(this, args);
        }

        /// <summary>
        /// The updator returns the names of the properties it changed. Events are re-enabled even
        /// if it throws; in that case the exception propagates and no event is raised. Events end
        /// up enabled after any call, even if they were off before it.
        /// </summary>
        public string[] Update(Func<ITickmark, string[]> updator, bool fireEventAfterUpdating)
        {
            fireEvents = false;
            string[] changedProperties = new string[] { };
            try
            {
                changedProperties = updator(this);
            }
            finally
            {
                fireEvents = true;
            }

            if (fireEventAfterUpdating)
            {
                OnTickmarkChanged(new TickmarkChangedArgs(this, ItemChange.Update, changedProperties));
            }

            return changedProperties;
        }

        /// <summary>
        /// Invariant culture writes the decimal separator as a dot whatever the machine's locale,
        /// so 1234.5 becomes "1234.5".
        /// </summary>
        protected virtual void SerializeBaseProperties(XElement element)
        {
            element.SetAttributeValue(XMLAttributeAmount, Amount.ToString(CultureInfo.InvariantCulture));
            element.SetAttributeValue(XMLAttributeFilename, FileName);

            // Convey offset only when there's a custom tickmark location.
            if (CustomTickmarkLocation)
            {
                element.SetAttributeValue(XMLAttributeTickmarkLocationOffsetLeft, TickmarkLocationOffset.X.ToString(CultureInfo.InvariantCulture));
                element.SetAttributeValue(XMLAttributeTickmarkLocationOffsetTop, TickmarkLocationOffset.Y.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Returns false and leaves the tickmark untouched when the amount attribute is absent, and
        /// a present but malformed amount makes decimal.Parse throw. The offset is restored only
        /// when both draw attributes parse; otherwise CustomTickmarkLocation keeps its current
        /// value.
        /// </summary>
        protected static bool DeserializeBaseProperties(XElement element, SingleTickmark tickmark)
        {
            string amount = element.Attribute(XMLAttributeAmount)?.Value;
            if (amount != null)
            {
                var parsedAmount = decimal.Parse(amount, CultureInfo.InvariantCulture);
                tickmark.Amount = parsedAmount;

                string filename = element.Attribute(XMLAttributeFilename)?.Value;
                tickmark.FileName = filename;

                // Re-establishing the transformed offset when coordinates are custom.
                string drawLeft = element.Attribute(XMLAttributeTickmarkLocationOffsetLeft)?.Value;
                string drawTop = element.Attribute(XMLAttributeTickmarkLocationOffsetTop)?.Value;

                if (float.TryParse(drawLeft, NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                    float.TryParse(drawTop, NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    tickmark.TickmarkLocationOffset = new PointF(x, y);
                    tickmark.CustomTickmarkLocation = true;
                }

                return true;
            }

            return false;
        }
    }

    public class TickmarkStampInfo
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Color Color { get; set; }
        public ReviewStatus Status { get; set; }
    }
}
