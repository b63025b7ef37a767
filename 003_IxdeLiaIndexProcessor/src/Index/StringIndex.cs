/*
 * Splits each sentence on single spaces and records every usable fragment in a dictionary that
 * maps normalized text to the list of locations where it occurs. For each fragment, IndexSentence
 * first sets the context's index type and the fragment's offset and length, then
 * CheckWordAndInsert builds the location from that context, so the range must be set before the
 * insert. Locations from text outside the main rotation are also added to the collection's
 * NotInMainOrientation list.
 */
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxdeLia.Index.Processor.Index
{
    public class StringIndex : BaseIndex
    {
        public Dictionary<string, List<IndexedLocation>> Index { get; }

        internal StringIndex(IndexCollection indexCollection) : base("string", indexCollection)
        {
            Index = new Dictionary<string, List<IndexedLocation>>();
            NeedsDigits = 0;
            MinLength = 1;
        }

        private void CheckWordAndInsert(BaseIndexContext context, string word)
        {
            // Null, whitespace-only and all-NUL fragments are skipped; splitting "a  b" yields an
            // empty middle fragment, which is dropped here.
            if (!string.IsNullOrWhiteSpace(word) && word.Any(c => c != '\0'))
            {
                // Any exception while building or inserting the location is swallowed, so that
                // fragment is simply left out of the index.
                try
                {
                    var insertLocation = context.CreateIndexedLocation();

                    if (!context.TextIsInMainRotation)
                    {
                        IndexCollection.NotInMainOrientation.Add(insertLocation);
                    }

                    // A single dash or symbol character is used unchanged, while every other
                    // fragment is normalized with dashes filtered and hyphens kept.
                    var wordToInsert = word.Length == 1 && (StringUtils.AllDashes.Contains(word) || char.IsSymbol(word[0])) ? word : StringUtils.RemoveSpecialCharactersAndLowerCase(word, filterDashes: true, filterHyphens: false);
                    Index.UpsertElement(wordToInsert, insertLocation);
                }
                catch { }
            }
        }

        internal override void IndexSentence(ref string joinedWithSpace, ref string joinedWithoutSpace, BaseIndexContext context)
        {
            context.SetIndexType(IndexType.String);
            var runningIndex = 0;
            foreach (var fragment in joinedWithSpace.Split(' '))
            {
                context.SetStringRange(runningIndex, fragment.Length);
                CheckWordAndInsert(context, fragment);

                runningIndex += fragment.Length;
            }
        }

        public override bool IsEmpty()
        {
            return Index.Keys.Count == 0;
        }
    }
}
