/*
 * Groups words of one orientation into a sentence and renders it as text. Words are appended or
 * inserted, and ComputeRect must be called to refresh Rect after the word list changes. Split sets
 * record the indexes after which a space belongs, and JoinSentence concatenates two sentences
 * while shifting the second one's split indexes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Utils;

namespace IxdeLia.Index.Processor.Models
{
    class Sentence
    {
        internal List<ISentenceWord> Words { get; set; }
        internal List<IPdfCharacter> Characters { get; set; }
        internal HashSet<int> SplitAfterWord { get; set; } = new HashSet<int>(); // all the words where a space should be inserted after
        internal HashSet<int> SplitAfterChar { get; set; } = new HashSet<int>(); // all the characters where a space should be inserted after
        internal int Orientation { get; set; }
        internal RectangleF Rect { get; private set; }

        private Sentence() { }
        internal Sentence(ISentenceWord word, int orientation)
        {
            Words = new List<ISentenceWord> { word };
            Orientation = orientation;
        }
        /// <summary>
        /// Joins the given sentence with line traversal from this sentence to otherSentence
        /// Note that this function join also alter the results from SentenceToString since it adds splits in the general policy
        /// where we should avoid duplicates String modifications
        /// </summary>
        internal Sentence JoinSentence(Sentence otherSentence)
        {
            // The split sets are copied so that joining never alters this sentence's own splits.
            var splitAfterWord = SplitAfterWord.ToHashSet();
            if (otherSentence.Words.Count > 0)
            {
                // A space goes after this sentence's last word so the two parts don't run
                // together; e.g. with 3 words here, index 2 joins the set and the other sentence's
                // split 0 becomes 3.
                if (Words.Count > 0)
                    splitAfterWord.Add(Words.Count - 1);
                splitAfterWord.UnionWith(otherSentence.SplitAfterWord.Select(i => i + Words.Count));
            }
            var splitAfterChar = SplitAfterChar.ToHashSet();
            if (otherSentence.Characters.Count > 0)
            {
                // Characters follow the same rule, using character indexes instead of word
                // indexes.
                if (Characters.Count > 0)
                    splitAfterChar.Add(Characters.Count - 1);
                splitAfterChar.UnionWith(otherSentence.SplitAfterChar.Select(i => i + Characters.Count));
            }
            // The joined sentence's Rect is not computed here; call ComputeRect on it before
            // reading Rect.
            return new Sentence
            {
                Words = Words.Concat(otherSentence.Words).ToList(),
                Characters = Characters.Concat(otherSentence.Characters).ToList(),
                SplitAfterWord = splitAfterWord,
                SplitAfterChar = splitAfterChar,
                Orientation = Orientation
            };
        }

        internal void Add(ISentenceWord word)
        {
            Words.Add(word);
        }

        internal void Insert(int location, ISentenceWord word)
        {
            Words.Insert(location, word);
        }

        internal void ComputeRect()
        {
            Rect = Words.Select(word => word.BaseRect).Union();
        }
        internal string SentenceToString(bool spaceSeperated = true)
        {
            var stringBuilder = new System.Text.StringBuilder(Words.Count * 10);
            for (int i = 0; i < Words.Count; i++)
            {
                stringBuilder.Append(Words[i].Text);
                if (spaceSeperated)
                {
                    // A null SplitAfterWord means a space after every word; otherwise only the
                    // listed indexes get one.
                    if (SplitAfterWord == null || SplitAfterWord.Contains(i))
                    {
                        stringBuilder.Append(" ");
                    }
                }
            }
            if (spaceSeperated && SplitAfterWord == null)
            {
                // Removes the trailing space added after the last word in the null case; e.g.
                // words A and B give "A B " and then "A B".
                stringBuilder.Length -= 1;
            }
            return stringBuilder.ToString();
        }
    }
}
