/*
 * Presents a set of ReviewItems as one tickmark for drawing and hit-testing. Type, status, page
 * and file are read from the first item, so Items must not be empty; the target area and tickmark
 * box combine all items. Writes to status, the custom-location flag and the offset are pushed to
 * every item. A status change raises one group-level TickmarkChanged instead of one event per
 * item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Models;
using QualeZo.Utils;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.Drawing;
using QualeZo.Models.FinancialStatements.Enums;
using IxdeLia.Index.Processor.Models;
using System.Drawing.Drawing2D;

namespace QualeZo.Models;

public class GroupedTickmark : ITickmark, IDrawableShape
{
    public event TickmarkChangedHandler TickmarkChanged;

    private readonly bool fireEvents = true;

    private PointF tickmarkLocationOffset;

    /// <summary>
    /// Returns the first item's CustomText only when no item has a null CustomText. Empty Items, or
    /// any null among them, gives null.
    /// </summary>
    public string CustomText
    {
        get
        {
            if (Items.Any())
            {
                var containsNonNullCustomText = Items.Any(i => i.CustomText == null);
                if (!containsNonNullCustomText)
                {
                    return Items.First().CustomText;
                }
            }
            return null;
        }
    }

    public List<ReviewItem> Items { get; set; }

    public ReviewType Type => Items.First().Type;

    public ReviewStatus Status
    {
        get => Items.First().Status;
        set
        {
            // Nothing happens when every item already has the value, so no event fires for a set
            // that changes nothing. Items are updated with their own events suppressed, so
            // listeners see a single change.
            if (Items.Any(i => i.Status != value))
            {
                foreach (ReviewItem item in Items)
                {
                    item.Update(i =>
                    {
                        i.Status = value;
                        return new[] { nameof(Status) };
                    }, fireEventAfterUpdating: false);
                }

                if (fireEvents)
                {
                    TickmarkChanged?.Invoke(this, new TickmarkChangedArgs(this, ItemChange.Update, new[] { nameof(Status) }));
                }
            }
        }
    }
    public int PageNumber => Items.First().PageNumber;
    public string FileName => Items.First().FileName;
    public RectangleF TargetLocation => Items.Select(item => item.TargetLocation).Union();
    public int Index { get; set; }
    /// <summary>
    /// True if any item has a custom location; setting the value writes it to every item.
    /// </summary>
    public bool CustomTickmarkLocation
    {
        get
        {
            return Items.Any(item => item.CustomTickmarkLocation);
        }
        set
        {
            foreach (var item in Items)
            {
                item.CustomTickmarkLocation = value;
            }
        }
    }
    public RectangleF TickmarkLocation { get; set; }

    /// <summary>
    /// The setter also writes the offset to every item, so the items stay in step with the group.
    /// </summary>
    public PointF TickmarkLocationOffset
    {
        get => tickmarkLocationOffset;
        set
        {
            tickmarkLocationOffset = value;
            foreach (var item in Items)
            {
                item.TickmarkLocationOffset = value;
            }
        }
    }

    public Shape Shape { get; set; }
    public RectangleF Coordinates { get; set; }
    public Color ColorBrush { get; set; }
    public string Text { get; set; }
    public Font Font { get; set; }


    /// <summary>
    /// Items is assigned first because CalculateGroupRectangle reads it. The group offset is copied
    /// only when every item has a custom location and all items share one offset; otherwise it
    /// stays the default PointF.
    /// </summary>
    public GroupedTickmark(List<ReviewItem> items)
    {
        Items = items;
        TickmarkLocation = CalculateGroupRectangle(this);
        if (items.All(i => i.CustomTickmarkLocation))
        {
            if (items.Select(i => i.TickmarkLocationOffset).Distinct().Count() == 1)
            {
                TickmarkLocationOffset = items.First().TickmarkLocationOffset;
            }
        }
    }

    /// <summary>
    /// Bounding box of all items' tickmark locations. For example, (10,20,5,5) and (30,15,10,5)
    /// give (10,15,30,10). Empty Items throws from First.
    /// </summary>
    public static RectangleF CalculateGroupRectangle(GroupedTickmark group)
    {
        float minLeft = group.Items.Select(item => item.TickmarkLocation).OrderBy(loc => loc.Left).First().Left;
        float maxRight = group.Items.Select(item => item.TickmarkLocation).OrderByDescending(loc => loc.Right).First().Right;
        float minTop = group.Items.Min(item => item.TickmarkLocation.Top);
        float maxBottom = group.Items.Max(item => item.TickmarkLocation.Bottom);
        return new RectangleF(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
    }

    /// <summary>
    /// Chooses the color from Status; any other status keeps the empty Color made by new(), and the
    /// returned text is always the same.
    /// </summary>
    public (string, Color) GetStampInformation()
    {
        Color color = new();
        switch (Status)
        {
            case ReviewStatus.Accepted:
                color = Color.FromArgb(20, 73, 196);
                break;
            case ReviewStatus.Declined:
                color = Color.Red;
                break;
            case ReviewStatus.Comment:
                color = Color.FromArgb(93, 111, 126);
                break;
        }
        return ("PY", color);
    }

    /// <summary>
    /// True when any of this group's indexed locations also appears among the other tickmark's; the
    /// other's locations are recomputed for each candidate.
    /// </summary>
    public bool SameTargetAs(ITickmark other, IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex)
    {
        return GetTargetIndexedLocations(amountNoPartialsIndex).Any(loc => other.GetTargetIndexedLocations(amountNoPartialsIndex).Contains(loc));
    }

    public IEnumerable<IndexedLocation> GetTargetIndexedLocations(IDictionary<decimal, List<IndexedLocation>> amountNoPartialsIndex)
    {
        return Items.Select(item => item.FindIndexedLocation(amountNoPartialsIndex));
    }

    /// <summary>
    /// A different page or a default (empty) TickmarkLocation means no hit. Otherwise the rectangle
    /// is tested against the box shifted by the offset.
    /// </summary>
    public bool ContainsRect(RectangleF rotatedRect, int rectPageNumber)
    {
        if (PageNumber != rectPageNumber || TickmarkLocation == default)
        {
            return false;
        }
        return RectangleFExtensions.OffsetCopy(TickmarkLocation, TickmarkLocationOffset).Contains(rotatedRect);
    }

    /// <summary>
    /// Overlap must exceed the fraction on both axes, each measured against the box shifted by the
    /// offset.
    /// </summary>
    public bool OverlapsMoreThan(RectangleF rotatedRect, float overlapFraction, int rectPageNumber)
    {
        if (PageNumber != rectPageNumber || TickmarkLocation == default)
        {
            return false;
        }
        return rotatedRect.YOverlapMoreThan(RectangleFExtensions.OffsetCopy(TickmarkLocation, TickmarkLocationOffset), overlapFraction) && rotatedRect.XOverlapMoreThan(RectangleFExtensions.OffsetCopy(TickmarkLocation, TickmarkLocationOffset), overlapFraction);
    }
}
