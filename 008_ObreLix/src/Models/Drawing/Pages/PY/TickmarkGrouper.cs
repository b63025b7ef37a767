/*
 * Merges one page's review items into grouped tickmarks when they sit close together vertically
 * and line up on the left or right edge. Items group only with others of the same type, status and
 * custom text. Hidden items are skipped, and items with a non-default comment never join a group.
 * Groups of two or more become StatementGroupedTickmarks through the factory, while single items
 * go back through unusedItems so the caller can draw them alone.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Models;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing.Pages.PY
{
    public class TickmarkGrouper
    {
        private readonly IDrawableItemsFactory drawableItemsFactory;
        /// <summary>
        /// Items count as neighbours when the vertical gap between them is under 10 and their left
        /// or right edges differ by under 15, in the units of the target rectangles.
        /// </summary>
        public readonly int vertical_threshold = 10;
        public readonly int horizontal_threshold = 15;

        public TickmarkGrouper(IDrawableItemsFactory drawableItemsFactory)
        {
            this.drawableItemsFactory = drawableItemsFactory;
        }

        public List<StatementGroupedTickmark> CreateGroupedTickmarks(List<ReviewItem> reviewItems, List<ReviewItem> selectedReviewItems, List<RectangleF> separatorRectangles, out List<ReviewItem> unusedItems)
        {
            // A null list or items from more than one page throw before unusedItems is assigned.
            if (reviewItems == null)
                throw new System.NullReferenceException("reviewItems");

            if (reviewItems.Select(ri => ri.PageNumber).Distinct().Count() > 1)
                throw new System.InvalidOperationException("all reviewItems should be on the same page");

            unusedItems = new List<ReviewItem>();

            // An empty list gives no groups and an empty unusedItems.
            if (!reviewItems.Any())
                return new List<StatementGroupedTickmark>();

            var pageNumber = reviewItems.First().PageNumber;

            var result = new List<StatementGroupedTickmark>();
            // Hidden items end up neither in a group nor in unusedItems.
            var visibleReviewItems = reviewItems.Where(ri => ri.Status != ReviewStatus.Hidden);

            var statusesAndTypesAndCustomIcons = visibleReviewItems.GroupBy(i => new { i.Type, i.Status, i.CustomText });

            foreach (var sameStatusAndType in statusesAndTypesAndCustomIcons)
            {
                var reviewItemsWithStatusAndType = sameStatusAndType.ToList();
                var nonOverLappingGroups = new List<List<ReviewItem>>();

                // The grouping is greedy. It seeds a group with the first remaining item, then
                // repeatedly pulls in every remaining item next to any member until a pass adds
                // nothing. This chains items: if A is near B and B is near C, then A, B and C form
                // one group even when A is not near C.
                while (reviewItemsWithStatusAndType.Count > 0)
                {
                    var newGroup = new List<ReviewItem>();

                    var keepLooping = true;
                    while (reviewItemsWithStatusAndType.Count > 0 && keepLooping)
                    {
                        keepLooping = false;
                        if (newGroup.Count == 0)
                        {
                            newGroup.Add(reviewItemsWithStatusAndType[0]);
                            reviewItemsWithStatusAndType.RemoveAt(0);
                            keepLooping = true;
                        }
                        else
                        {
                            // ToList takes a snapshot, because the loop removes items from the
                            // list being filtered and enumerating that list directly would fail
                            // once it changed.
                            foreach (var unusedItem in reviewItemsWithStatusAndType.Where(unusedItem => newGroup.Any(newGroupItem =>
                                ReviewItemsNextToEachOther(newGroupItem, unusedItem, separatorRectangles)
                                && CommentIsEmptyOrDefault(newGroupItem)
                                && CommentIsEmptyOrDefault(unusedItem)))
                                                            .ToList())
                            {
                                newGroup.Add(unusedItem);
                                reviewItemsWithStatusAndType.Remove(unusedItem);
                                keepLooping = true;
                            }
                        }
                    }

                    nonOverLappingGroups.Add(newGroup);
                }

                foreach (var nonOverlappingGroup in nonOverLappingGroups)
                {
                    // A group of one means the item had no neighbour, so it is handed back to be
                    // drawn on its own.
                    if (nonOverlappingGroup.Count == 1)
                    {
                        unusedItems.AddRange(nonOverlappingGroup);
                    }
                    else
                    {
                        result.Add(drawableItemsFactory.CreateStatementGroupTickmark(nonOverlappingGroup, selectedReviewItems, pageNumber));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// When separatorRectangles is null, only distance decides.
        /// </summary>
        private bool ReviewItemsNextToEachOther(ReviewItem a, ReviewItem b, List<RectangleF> separatorRectangles = null)
        {
            // Example: A spans top 100 to bottom 120 and B has top 125, so |120-125| = 5 < 10;
            // with left edges at 50 and 60 the difference is 10 < 15, so the two are groupable.
            var rectangleA = a.Target.ToRectangleF();
            var rectangleB = b.Target.ToRectangleF();
            bool isGroupable =
                (System.Math.Abs(rectangleA.Bottom - rectangleB.Top) < vertical_threshold || System.Math.Abs(rectangleB.Bottom - rectangleA.Top) < vertical_threshold) &&
                (System.Math.Abs(rectangleA.Right - rectangleB.Right) < horizontal_threshold ||
                    System.Math.Abs(rectangleA.Left - rectangleB.Left) < horizontal_threshold);

            bool hasSeparatorLineBetween = false;
            if (separatorRectangles != null)
            {
                foreach (var separatorRect in separatorRectangles)
                {
                    // A separator blocks grouping when it lies wholly between A's bottom and B's
                    // top, or when it starts above A's top and ends below B's bottom.
                    if ((separatorRect.Top > rectangleA.Bottom && separatorRect.Bottom < rectangleB.Top) ||
                        (separatorRect.Top < rectangleA.Top && separatorRect.Bottom > rectangleB.Bottom))
                    {
                        hasSeparatorLineBetween = true;
                        break;
                    }
                }
            }

            return isGroupable && !hasSeparatorLineBetween;
        }

        private bool CommentIsEmptyOrDefault(ReviewItem reviewItem)
        {
            // A comment equal to GetDefaultComment(false) counts as empty, so an item holding only
            // the default text can still be grouped.
            return string.IsNullOrWhiteSpace(reviewItem.Comment) || reviewItem.Comment == reviewItem.GetDefaultComment(false);
        }
    }
}
