/*
 * Represents a comment pinned to a page region, with its text, thread, author, times and resolved
 * state, plus the colors used to draw it and its cell. It starts selected, and AdjustCoordinates
 * gives a box of the wrong shape a fixed default size.
 */
using System;
using System.Drawing;

namespace QualeZo.Models
{
    public class CommentSnip : Snip
    {
        public CommentSnip(
            Guid guid,
            Guid documentId,
            string fileName,
            string snipName,
            int pageNumber,
            float x1,
            float y1,
            float x2,
            float y2,
            string content
            ) : base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
            Selected = true;
            Content = content;
        }

        /// <summary>
        /// Same value as the snip's Guid, so the comment and its snip share one id.
        /// </summary>
        public Guid CommentId => Guid;

        public string Content { get; set; }

        public bool RecalculateHeight { get; set; }

        public readonly int BASE_COMMENT_FONT_SIZE = 15;

        public readonly int MIN_COMMENT_HEIGHT = 15;

        public readonly float COMMENTSNIP_HEIGHT = 24;

        public readonly float COMMENTSNIP_WIDTH = 24;

        public string ThreadId { get; set; }

        public DateTimeOffset CreationTime { get; set; }

        public DateTimeOffset? LastEditTime { get; set; }

        public string Author { get; set; }

        public bool IsResolved { get; set; }

        /// <summary>
        /// Static so the color can be read without an instance; SnipColor returns the same value.
        /// </summary>
        public static Color SnipColorStatic()
        {
            return Color.White;
        }

        public override Color SnipColor()
        {
            return SnipColorStatic();
        }

        public override Color SnipBorderColor()
        {
            return Color.Pink;
        }

        /// <summary>
        /// Same opaque ARGB text and fill colors as ReferenceSearchSnip.
        /// </summary>
        public override Color CellTextColor()
        {
            return Color.FromArgb(255, 156, 87, 0);
        }

        public override Color CellInteriorColor()
        {
            return Color.FromArgb(255, 255, 235, 156);
        }

        public void AdjustCoordinates()
        {
            // When X1 is not less than X2, the box gets the fixed width: X1=50, X2=50 gives X2=74.
            if (X1 >= X2)
            {
                X2 = X1 + COMMENTSNIP_WIDTH;
            }
            // The test here is Y1 <= Y2: Y1=100, Y2=100 gives Y2=124, while Y1=100, Y2=80 is left
            // alone.
            if (Y1 <= Y2)
            {
                Y2 = Y1 + COMMENTSNIP_HEIGHT;
            }
        }
    }

}
