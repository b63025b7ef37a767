using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Drawing
{
    /// <summary>
    /// A simple interval tree
    /// </summary>
    public class IntervalTree
    {
        // boundingBox, pageNumber
        private readonly HashSet<(RectangleF, int)> intervals =
            new HashSet<(RectangleF, int)>();

        /// <summary>
        /// Stored rectangles are shrunk by this amount on each side, so up to 5 units of overlap at
        /// the edges is not counted as a collision.
        /// </summary>
        public float AllowedOverlap { get; private set; } = 5;

        /// <summary>
        /// The maximum number of attempts this interval tree will try to find a free spot on the page.
        /// Every attempt will return a position that is offset from the previous one.
        /// </summary>
        
        public int MaxAttempts { get; private set; } = 3;


        public RectangleF Insert(RectangleF rectangle, int pageNumber, int maxWidth, int maxHeight)
        {
            // Places the rectangle on the page at its adjusted position and records it, so later
            // inserts on the same page avoid it.
            RectangleF newPosition = FindNonOverlappingPosition(rectangle, pageNumber, maxWidth, maxHeight);

            intervals.Add((newPosition, pageNumber));

            return newPosition;
        }

        private RectangleF FindNonOverlappingPosition(RectangleF rectangle, int pageNumber, int maxWidth, int maxHeight)
        {
            if (intervals.Count == 0)
            {
                // The first rectangle on any page is taken as given, with no clamping to maxWidth
                // or maxHeight.
                return rectangle;
            }

            // After MaxAttempts passes the last position is returned even if it still overlaps.
            for (int attempt = 0; attempt < MaxAttempts; ++attempt)
            {
                var overlaps = intervals.Where(i =>
                    i.Item2 == pageNumber &&
                    RectangleAdjustedToOverlap(i.Item1).IntersectsWith(rectangle));

                bool wasOverlapping = false;

                foreach (var overlap in overlaps)
                {
                    RectangleF overlapBounds = overlap.Item1; 

                    // Keeps a margin of 1% of the page width from the right and bottom edges, e.g.
                    // 6 units when maxWidth is 600.
                    float offset = maxWidth * 0.01f;
                    float newX = rectangle.X;
                    float newY = rectangle.Y;

                    // The rectangle is moved to the right of the overlap first; it is moved down
                    // only when moving right would pass the right margin.
                    newX = System.Math.Max(rectangle.X, overlapBounds.Right + 1);
                    if (newX + rectangle.Width + offset> maxWidth)
                    {
                        // Pinned to the right margin, e.g. maxWidth 600, width 100, offset 6 gives
                        // x 494.
                        newX = maxWidth - rectangle.Width - offset;

                        newY = System.Math.Max(rectangle.Y, overlapBounds.Bottom + 1);
                        if (newY + rectangle.Height + offset > maxHeight)
                        {
                            newY = maxHeight - rectangle.Height - offset;
                        }
                    }

                    // The query is lazy, so later overlaps in the same pass are still checked
                    // against the original rectangle, not this moved one.
                    rectangle = new RectangleF(newX, newY, rectangle.Width, rectangle.Height);
                    wasOverlapping = true;
                }

                if (!wasOverlapping)
                {
                    break;
                }
            }

            return rectangle;
        }

        /// <summary>
        /// Apply the allowed overlap to the rectangle.
        /// By moving the left bound a by an offset of 'allowedOverlap', we are directly implementing the space logic.
        /// </summary>
        private RectangleF RectangleAdjustedToOverlap(RectangleF rectangle)
        {
            // A stored rectangle narrower than twice AllowedOverlap gets a negative width here,
            // which means it counts as overlapping nothing.
            return new RectangleF(
                  rectangle.X + AllowedOverlap,
                  rectangle.Y + AllowedOverlap,
                  rectangle.Width - AllowedOverlap * 2,
                  rectangle.Height - AllowedOverlap * 2
            );
        }
    }
}
