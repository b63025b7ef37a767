/*
 * Helpers that classify review items and choose which way an item's marker points, based on where
 * its context items lie relative to its target. TrySetOrientation either forces a given
 * orientation or counts the direction of each context item's centre from the target centre and
 * takes the most common one. It returns true only when the orientation actually changed.
 */
using QualeZo.Models.FinancialStatements.ReviewItems;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Models;

public static class ReviewItemExtensions
{
    public static bool IsSuggestion(this ReviewItem item) => item is ReviewItemSuggestion;

    public static bool IsComment(this ReviewItem item) => item.Status == ReviewStatus.Comment;

    public static bool TrySetOrientation(this ReviewItem reviewItem, ReviewOrientation forceOrientation = ReviewOrientation.None)
    {
        if (reviewItem == null)
        {
            return false;
        }

        if (forceOrientation != ReviewOrientation.None)
        {
            return TryUpdateReviewOrientation(reviewItem, forceOrientation);
        }

        var contextItem = reviewItem.ContextItems;
        if (contextItem == null || !contextItem.Any())
        {
            return TryUpdateReviewOrientation(reviewItem, ReviewOrientation.Up);
        }

        // A default (all-zero) target rectangle gives no position to compare from, so the
        // orientation is left alone.
        var tl = reviewItem.TargetLocation;

        if (tl == default)
        {
            return false;
        }

        var counts = new Dictionary<ReviewOrientation, int>
        {
            { ReviewOrientation.Up, 0 },
            { ReviewOrientation.Down, 0 },
            { ReviewOrientation.Left, 0 },
            { ReviewOrientation.Right, 0 }
        };

        foreach (var ci in contextItem)
        {
            var ctl = ci.TargetLocation;
            var itemOrientation = GetItemOrientation(tl, ctl);
            counts[itemOrientation]++;
        }

        // Up is the fallback; another direction wins only with a strictly higher count, so a tie
        // with Up keeps Up.
        var newOrientation = ReviewOrientation.Up;

        foreach (var orientation in counts.Keys)
        {
            if (orientation != ReviewOrientation.Up && counts[orientation] > counts[newOrientation])
            {
                newOrientation = orientation;
            }
        }

        return TryUpdateReviewOrientation(reviewItem, newOrientation);
    }

    private static bool TryUpdateReviewOrientation(ReviewItem reviewItem, ReviewOrientation reviewOrientation)
    {
        if (reviewItem.Orientation == reviewOrientation)
        {
            return false;
        }
        reviewItem.Orientation = reviewOrientation;
        return true;
    }

    /// <summary>
    /// The dominant axis of the centre offset decides the direction. Target centre (100, 50) and
    /// context centre (40, 60) give xDiff 60 and yDiff -10, hence Left. Equal magnitudes, including
    /// identical centres, give Up.
    /// </summary>
    private static ReviewOrientation GetItemOrientation(RectangleF targetLocation, RectangleF contextItemRectangle)
    {
        var targetCenter = GetCenter(targetLocation);
        var testLocation = GetCenter(contextItemRectangle);

        var xDiff = targetCenter.X - testLocation.X;
        var yDiff = targetCenter.Y - testLocation.Y;

        if (Math.Abs(xDiff) > Math.Abs(yDiff))
        {
            return xDiff > 0 ? ReviewOrientation.Left : ReviewOrientation.Right;
        }
        else if (Math.Abs(xDiff) < Math.Abs(yDiff))
        {
            return yDiff > 0 ? ReviewOrientation.Up : ReviewOrientation.Down;
        }
        else
        {
            return ReviewOrientation.Up;
        }
    }

    /// <summary>
    /// A zero or negative width or height falls back to the X or Y edge instead of the midpoint.
    /// </summary>
    private static PointF GetCenter(RectangleF rectangle)
    {
        float center_x = rectangle.Width > 0 ? rectangle.X + rectangle.Width / 2 : rectangle.X;
        float center_y = rectangle.Height > 0 ? rectangle.Y + rectangle.Height / 2 : rectangle.Y;

        return new PointF(center_x, center_y);
    }
}
