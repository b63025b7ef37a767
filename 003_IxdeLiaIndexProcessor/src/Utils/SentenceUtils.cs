/*
 * Finds vertical neighbours among a page's sentences. ComputeSentenceRectanglesAndOrder must run
 * first, because it fills each sentence's Rect and sorts the sentences by Top, which the lookups
 * rely on. The lookups walk outward from a base index and give up once the vertical gap exceeds
 * the base sentence's height. A candidate qualifies when its rectangle, stretched or shifted by
 * half its height toward the base, overlaps the base by more than 10% vertically and 20%
 * horizontally.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class SentenceUtils
    {
        internal static List<Sentence> ComputeSentenceRectanglesAndOrder(List<Sentence> sentencesToProcess)
        {
            foreach (var s in sentencesToProcess)
            {
                s.ComputeRect();
            }

            // OrderBy is stable, so sentences with equal Top keep their input order.
            return sentencesToProcess.OrderBy(s => s.Rect.Top).ToList();
        }

        internal static bool GetSentenceAbove(this List<Sentence> orderedSentences, int baseSentenceIndex,
            out Sentence sentenceAbove)
        {
            sentenceAbove = null;
            var baseSentence = orderedSentences[baseSentenceIndex];
            for (var i = baseSentenceIndex - 1; i >= 0; i--)
            {
                var sentence = orderedSentences[i];
                // Stops at the first candidate whose bottom lies more than one base height above
                // the base's top. For example, top 100, height 12 and candidate bottom 85 give a
                // gap of 15 > 12, so the result is false.
                if (baseSentence.Rect.Top - sentence.Rect.Bottom > baseSentence.Rect.Height)
                {
                    return false;
                }

                // Extending the candidate's height downward by half lets a line separated by a
                // small gap still overlap the base vertically.
                var sentenceAboveRect = new RectangleF(sentence.Rect.X, sentence.Rect.Y, sentence.Rect.Width,
                    sentence.Rect.Height + sentence.Rect.Height / 2);
                if (RectangleFUtils.YOverlapMoreThan(baseSentence.Rect, sentenceAboveRect, 10.0f / 100.0f) &&
                    RectangleFUtils.XOverlapMoreThan(baseSentence.Rect, sentenceAboveRect, 20.0f / 100.0f))
                {
                    sentenceAbove = sentence;
                    return true;
                }
            }

            return false;
        }

        internal static bool GetSentenceBelow(List<Sentence> orderedSentences, int baseSentenceIndex,
            out Sentence sentenceBelow)
        {
            sentenceBelow = null;
            var baseSentence = orderedSentences[baseSentenceIndex];
            for (var i = baseSentenceIndex + 1; i < orderedSentences.Count; i++)
            {
                var sentence = orderedSentences[i];
                if (sentence.Rect.Top - baseSentence.Rect.Bottom > baseSentence.Rect.Height)
                {
                    return false;
                }

                // Moving the candidate up by half its height makes its top reach toward the base
                // while its height stays the same.
                var sentenceBelowRect = new RectangleF(sentence.Rect.X, sentence.Rect.Y - sentence.Rect.Height / 2,
                    sentence.Rect.Width, sentence.Rect.Height);
                if (RectangleFUtils.YOverlapMoreThan(baseSentence.Rect, sentenceBelowRect, 10.0f / 100.0f) &&
                    RectangleFUtils.XOverlapMoreThan(baseSentence.Rect, sentenceBelowRect, 20.0f / 100.0f))
                {
                    sentenceBelow = sentence;
                    return true;
                }
            }

            return false;
        }

        internal static int GetIndexOfFirstSentenceAbove(this List<Sentence> orderedSentences, int baseSentenceIndex)
        {
            var baseSentence = orderedSentences[baseSentenceIndex];
            // The loop never tests index 0. When no sentence down to index 1 is farther than one
            // base height, the method returns 0.
            for (var otherSentenceIndex = baseSentenceIndex - 1; otherSentenceIndex > 0; otherSentenceIndex--)
            {
                var sentence = orderedSentences[otherSentenceIndex];
                if (baseSentence.Rect.Top - sentence.Rect.Bottom > baseSentence.Rect.Height)
                {
                    return otherSentenceIndex;
                }
            }

            return 0;
        }
    }
}
