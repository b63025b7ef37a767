/*
 * Groups a page's words into sentences and maps PDF oriented rectangles into top-left-origin
 * rectangles for a given page rotation. GetSentenceInfoForPage walks the page words in order. It
 * rounds each word's angle to a quarter turn and builds a rectangle converter for that rotation.
 * It then either attaches the word to the first existing sentence it touches or starts a new
 * sentence. A second pass measures the gap between neighbouring words in each sentence in
 * character widths, records split points, and flattens the characters. RectangleFExtensions
 * supplies small geometry helpers used by the rectangle utilities.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class PdfUtils
    {
        internal static readonly int StandardDPI = 72;
        /// <summary>
        /// Used only by IsSimilarRotation, which compares angles that have already been snapped to
        /// multiples of 90.
        /// </summary>
        internal static readonly int RotationDifferenceThreshold = 5; // In degrees

        // Function that takes an IOrientedRectangle and returns a List of PointFs that are the edge points of the rectangle with the lowest X and Y values and the highest X and Y values
        internal static List<PointF> ExtractPointsFromOrientedRectangle(IOrientedRectangle r)
        {
            var lowestX = r.X;
            var lowestY = r.Y;
            // The far corner is the origin plus the width along the angle and the height along the
            // perpendicular. At angle 0 this gives (X+W, Y−H), so the height runs downward from Y.
            var highestX = r.X + r.Width * Math.Cos(r.Angle) + r.Height *  Math.Sin(r.Angle);
            var highestY =  r.Y + r.Width * Math.Sin(r.Angle) - r.Height * Math.Cos(r.Angle);
            // Swapping each axis independently makes the first point the minimum corner and the
            // second the maximum, whatever the sign of the angle.
            if (lowestX > highestX)
            {
                (lowestX, highestX) = (highestX, lowestX);
            }
            if (lowestY > highestY)
            {
                (lowestY, highestY) = (highestY, lowestY);
            }

            return new List<PointF>{new PointF(Convert.ToSingle(lowestX), Convert.ToSingle(lowestY)), new PointF(Convert.ToSingle(highestX), Convert.ToSingle(highestY))};

        }

        // Function that takes a such as the one that ExtractPointsFromOrientedRectangle returns and returns a tuple of the lowest X and Y values and the highest X and Y values
        public static (float minX, float minY, float maxX, float maxY) ConvertPointsToCoordinates(
            IEnumerable<PointF> points)
        {
            // The sequence is enumerated four times. Enumerable.Min and Max throw
            // InvalidOperationException on an empty sequence.
            float minX = points.Min(p => p.X);
            float minY = points.Min(p => p.Y);
            float maxX = points.Max(p => p.X);
            float maxY = points.Max(p => p.Y);
            return (minX, minY, maxX, maxY);
        }

        // Finds how many characters distance there is between two words. The second value indicates whether on left or right.
        private static (double distance, Position position) GetCharHorizontalDistance(RectangleF baseRect,
            string baseText,
            RectangleF otherRect, string otherText)
        {
            // RIGHT means the base lies to the right of the other rectangle.
            var position = baseRect.Left > otherRect.Left ? Position.RIGHT : Position.LEFT;
            // One value is the gap from other's right edge to base's left edge, the other the span
            // from base's right edge to other's left edge. For base Left 100 Width 10 and other
            // Left 80 Width 10 these are 10 and 30, and the minimum absolute value, 10, is kept,
            // so the result is unsigned.
            double distanceLR = baseRect.Left - (otherRect.Left + otherRect.Width);
            double distanceRL = baseRect.Left + baseRect.Width - otherRect.Left;
            double signedDistance = Math.Min(Math.Abs(distanceLR), Math.Abs(distanceRL));
            // Max(length, 1) avoids dividing by zero on empty text. The gap is then divided by the
            // wider per-character width. For example, 10 units over widths of 10 and 8 per
            // character gives 1 character.
            double baseRectWidthPerChar = baseRect.Width / Math.Max(baseText.Length, 1);
            double otherRectWidthPerChar = otherRect.Width / Math.Max(otherText.Length, 1);
            return (signedDistance / Math.Max(baseRectWidthPerChar, otherRectWidthPerChar), position);
        }

        /// <summary>
        /// Assumes the sentence has at least one word, which holds because sentences are only
        /// created from a single word.
        /// </summary>
        private static WordCanBeAddedToSentenceState CheckWordCanBeAddedToSentence(SentenceWord word, Sentence sInfo)
        {
            var firstWord = sInfo.Words[0];
            var lastWord = sInfo.Words[sInfo.Words.Count - 1];
            // The rotation is compared only against the sentence's last word.
            if (!IsSimilarRotation(word.OriginalWord.Rectangle.Angle, lastWord.OriginalWord.Rectangle.Angle))
            {
                return WordCanBeAddedToSentenceState.NO;
            }

            // Touching the first word is checked before touching the last word. A word whose X is
            // greater appends, while any other word prepends.
            if (word.BaseRectWithMargin.IntersectsWith(firstWord.BaseRectWithMargin))
            {
                return (word.BaseRect.X > firstWord.BaseRect.X)
                    ? WordCanBeAddedToSentenceState.APPEND
                    : WordCanBeAddedToSentenceState.PREPEND;
            }

            // With a single word, the first and last words are the same word, which has already
            // been tested.
            if (sInfo.Words.Count == 1)
            {
                return WordCanBeAddedToSentenceState.NO;
            }

            return (word.BaseRectWithMargin.IntersectsWith(lastWord.BaseRectWithMargin))
                ? WordCanBeAddedToSentenceState.APPEND
                : WordCanBeAddedToSentenceState.NO;
        }

        /// <summary>
        /// Both angles are snapped before comparing. For example, 0.03 rad (about 1.7°) and 0 both
        /// become 0 and match, while 0 and 90 differ by 90 and do not.
        /// </summary>
        private static bool IsSimilarRotation(double wordToAddRotation, double wordToModifyRotation)
        {
            var rotation1Degrees = RoundToNearest90Degrees(ConvertRadiansToDegrees(wordToAddRotation));
            var rotation2Degrees = RoundToNearest90Degrees(ConvertRadiansToDegrees(wordToModifyRotation));
            var difference = Math.Abs(rotation1Degrees - rotation2Degrees);
            return rotation1Degrees == rotation2Degrees || difference < RotationDifferenceThreshold;
        }

        /// <summary>
        /// The returned function converts a bottom-left-origin rectangle into a top-left-origin
        /// one. Page width and height are swapped for 90 and 270. A rotation outside 0, 90, 180 and
        /// 270 (including negative values) throws only when the function is called, not when it is
        /// created.
        /// </summary>
        public static Func<RectangleF, RectangleF> GenerateTopLeftRectRetrievalFunc(int rotation,
            double cropboxHeight, double cropBoxWidth)
        {
            return input =>
            {
                var baseWidth = (rotation % 180 == 0) ? cropBoxWidth : cropboxHeight;
                var baseHeight = (rotation % 180 == 90) ? cropBoxWidth : cropboxHeight;
                var xx0 = input.Width;
                var xx1 = input.Height;
                switch (rotation % 360)
                {
                    case 0:
                        // The Y axis is flipped against the page height. For example, height 800,
                        // Top 100 and Height 20 give 800 − 100 − 20 = 680.
                        return new RectangleF(Convert.ToSingle(input.Left),
                            Convert.ToSingle(baseHeight - input.Top - input.Height), Convert.ToSingle(xx0),
                            Convert.ToSingle(xx1));
                    case 90:
                        // X and Y swap, and so do width and height, with no flip.
                        return new RectangleF(Convert.ToSingle(input.Top),
                            Convert.ToSingle(input.Left), Convert.ToSingle(xx1),
                            Convert.ToSingle(xx0));
                    case 180:
                        return new RectangleF(Convert.ToSingle(baseWidth - input.Left - xx0), Convert.ToSingle(input.Top),
                            Convert.ToSingle(xx0),
                            Convert.ToSingle(xx1));
                    case 270:
                        // Both axes are flipped against the swapped page size, and the dimensions
                        // are swapped.
                        return new RectangleF(Convert.ToSingle(baseWidth - input.Top - xx1),
                            Convert.ToSingle(baseHeight - input.Left - xx0), Convert.ToSingle(xx1), Convert.ToSingle(xx0));
                    default:
                        throw new InvalidOperationException("Unsupported rotation: " + rotation);
                }
            };
        }

        internal static Func<IOrientedRectangle, RectangleF> GenerateTopLeftRectFromPorRetrievalFunc(int rotation,
            double cropboxHeight, double cropBoxWidth)
        {
            return input =>
            {
                var baseWidth = (rotation % 180 == 0) ? cropBoxWidth : cropboxHeight;
                var baseHeight = (rotation % 180 == 90) ? cropBoxWidth : cropboxHeight;
                var rotationDegrees = ConvertRadiansToDegrees(input.Angle);
                // Only 88–92° or 268–272° count as tilted, and the angle is not normalised, so
                // −90° does not qualify. Tilted words swap width and height before the page
                // rotation is applied.
                var isTilted = rotationDegrees is >= 88 and <= 92 or >= 268 and <= 272;
                var xx0 = isTilted ? input.Height : input.Width;
                var xx1 = isTilted ? input.Width : input.Height;
                var l = 0.0;
                var t = 0.0;
                switch (rotation % 360)
                {
                    case 0:
                        // Unlike the plain-rectangle variant, the height is not subtracted. For
                        // example, page height 800 and Y 100 give 680.
                        return new RectangleF(Convert.ToSingle(input.X),
                            Convert.ToSingle(baseHeight - input.Y), Convert.ToSingle(xx0),
                            Convert.ToSingle(xx1));
                    case 90:
                        return new RectangleF(Convert.ToSingle(input.Y),
                            Convert.ToSingle(input.X), Convert.ToSingle(xx1),
                            Convert.ToSingle(xx0));
                    case 180:
                        return new RectangleF(Convert.ToSingle(baseWidth - input.X), Convert.ToSingle(input.Y),
                            Convert.ToSingle(xx0),
                            Convert.ToSingle(xx1));
                    case 270:
                        l = input.Y;
                        t = input.X;
                        return new RectangleF(Convert.ToSingle(baseWidth - l),
                            Convert.ToSingle(baseHeight - t), Convert.ToSingle(xx1), Convert.ToSingle(xx0));
                    default:
                        throw new InvalidOperationException("Unsupported rotation: " + rotation);
                }
            };
        }
        
        internal static List<Sentence> GetSentenceInfoForPage(IPage page)
        {
            var sentences = new List<Sentence>();
            // A null or empty word list yields an empty list.
            if (page.Words == null || page.Words.Count == 0)
            {
                return sentences;
            }

            foreach (var word in page.Words)
            {
                var processed = false;
                var rotation = RoundToNearest90Degrees(ConvertRadiansToDegrees(word.Rectangle.Angle));
                // Each word gets a converter built from its own rounded rotation.
                var getTopLeftRect = GenerateTopLeftRectFromPorRetrievalFunc(rotation, page.Height, page.Width);
                var sWord = new SentenceWord(word, getTopLeftRect);
                // Sentences are tried in creation order, and the first one that accepts the word
                // wins.
                foreach (var sentence in sentences)
                {
                    var canBeAdded = CheckWordCanBeAddedToSentence(sWord, sentence);
                    switch (canBeAdded)
                    {
                        case WordCanBeAddedToSentenceState.PREPEND:
                            sentence.Insert(0, sWord);
                            // The sentence orientation is overwritten with the rotation of the
                            // word that was added most recently.
                            sentence.Orientation = rotation;
                            processed = true;
                            break;
                        case WordCanBeAddedToSentenceState.APPEND:
                            sentence.Add(sWord);
                            sentence.Orientation = rotation;
                            processed = true;
                            break;
                    }

                    if (processed)
                    {
                        break;
                    }
                }

                if (!processed)
                {
                    // The new sentence starts with this word, which guarantees the non-empty Words
                    // list that CheckWordCanBeAddedToSentence relies on.
                    sentences.Add(new Sentence(sWord, rotation));
                }
            }


            for (var sentenceIndex = 0; sentenceIndex < sentences.Count; sentenceIndex++)
            {
                var s = sentences[sentenceIndex];
                var chars = new List<IPdfCharacter>();
                // Starting at −1 makes the running total the 0-based index of each word's last
                // character. For words "ab" and "cd", the count after the first word is 1, which
                // is the index of 'b'.
                var charCount = -1;
                // Stops one word before the end so each pair of neighbours is visited once. A
                // single-word sentence skips the loop, and its characters are added afterward.
                for (var wordIndex = 0; wordIndex < s.Words.Count - 1; wordIndex++)
                {
                    var wordTilted = s.Words[wordIndex];
                    var nextWordTilted = s.Words[wordIndex + 1];

                    // Both characters are mapped with the rotation of the earlier word.
                    var wordRotation = RoundToNearest90Degrees(ConvertRadiansToDegrees(wordTilted.OriginalWord.Rectangle.Angle));

                    var getTopLeftRect = GenerateTopLeftRectFromPorRetrievalFunc(wordRotation, page.Height, page.Width);
                    var lastCharOfBase = wordTilted.Characters[wordTilted.Characters.Count - 1];
                    var firstCharOfNext = nextWordTilted.Characters[0];
                    // Only the single boundary characters and their one-letter texts are passed,
                    // so the per-character width is each character's own width.
                    var (distance, _) = GetCharHorizontalDistance(getTopLeftRect(lastCharOfBase.Rectangle),
                        wordTilted.Text.LastOrDefault().ToString(),
                        getTopLeftRect(firstCharOfNext.Rectangle), nextWordTilted.Text.FirstOrDefault().ToString());
                    
                    charCount += s.Words[wordIndex].Text.Length;
                    // The threshold is 0.2 character widths. For example, a gap of 1.5 with a
                    // per-character width of 5 gives 0.3 and records a split after this word and
                    // character.
                    if (distance > 2/10.0)
                    {
                        // This is a new word with chars distance bigger than a space
                        s.SplitAfterWord.Add(wordIndex);
                        s.SplitAfterChar.Add(charCount);
                    }

                    chars.AddRange(wordTilted.Characters);
                }

                // The final word's characters are added here because the loop never reaches it.
                chars.AddRange(s.Words[s.Words.Count - 1].Characters);
                s.Characters = chars;
            }

            return sentences;
        }

        private static double ConvertRadiansToDegrees(double angle)
        {
            return (180 * angle) / Math.PI;
        }

        /// <summary>
        /// Math.Round defaults to rounding half to even, so 45° (0.5) becomes 0 while 135° (1.5)
        /// becomes 180.
        /// </summary>
        internal static int RoundToNearest90Degrees(double angle)
        {
            // The result lies in 0..270; e.g. -90 degrees is turned into 270, so the switch in the
            // rectangle functions always finds a case.
            return ((int)(Math.Round(angle / 90.0) * 90.0) % 360 + 360) % 360;
        }
    }

    internal static class RectangleFExtensions
    {
        public static float MiddleX(this RectangleF rect)
        {
            return (rect.Left + rect.Right) / 2;
        }

        public static float MiddleY(this RectangleF rect)
        {
            return (rect.Top + rect.Bottom) / 2;
        }

        public static float Area(this RectangleF rect)
        {
            return rect.Width * rect.Height;
        }

        /// <summary>
        /// RectangleF.Intersect changes the instance it is called on and leaves it empty when the
        /// rectangles do not overlap, which gives an area of 0.
        /// </summary>
        public static RectangleF Intersection(this RectangleF rect, RectangleF rect2)
        {
            var result = rect.Copy();
            result.Intersect(rect2);
            return result;
        }

        public static RectangleF Copy(this RectangleF rect)
        {
            return new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
