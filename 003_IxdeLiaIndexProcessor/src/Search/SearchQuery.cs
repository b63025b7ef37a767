/*
 * Builds a search query from raw text: the text is lowercased and stripped of punctuation, with
 * symbols kept, then split into tokens. The constructor must set CleanedText before calling
 * Tokenize, which reads it.
 */
using IxdeLia.Index.Processor.Utils;
using System;
using System.Linq;

namespace IxdeLia.Index.Processor.Search
{
    class SearchQuery
    {
        /// <summary>
        /// Original text of search query.
        /// </summary>
        public string OriginalText { get; private set; }

        /// <summary>
        /// Query with removed special characters inside.
        /// </summary>
        public string CleanedText { get; private set; }

        /// <summary>
        /// All sub-strings of query, split by delimiters.
        /// </summary>
        public string[] Tokens { get; private set; }

        public bool ChineseOrJapanese { get; private set; }

        public SearchQuery(string text)
        {
            OriginalText = text;
            CleanedText = StringUtils.RemoveSpecialCharactersAndLowerCase(text, true, false);
            Tokenize(CleanedText);
        }

        public bool IsSingleWord()
        {
            // An empty CleanedText also counts as a single word, since Any finds nothing.
            return !CleanedText.Any(c => !c.IsLetterDigitOrSymbol());
        }

        public bool IsMultiWord()
        {
            // Unlike IsSingleWord, this also allows whitespace, so a single word passes too.
            return !string.IsNullOrEmpty(this.CleanedText) && !this.CleanedText.Any(c => !c.IsLetterDigitOrSymbol() && !char.IsWhiteSpace(c));
        }

        private void Tokenize(string str)
        {
            ChineseOrJapanese = StringUtils.IsJapaneseOrChinese(str);
            if (ChineseOrJapanese)
            {
                // The single spaces between words also become tokens.
                Tokens = str.ToCharArray().Select(c => c.ToString()).ToArray();
            }
            else
            {
                // An empty char array splits on whitespace. CleanedText is trimmed with runs
                // collapsed, so there are no empty tokens unless the text is empty.
                Tokens = str.Split(Array.Empty<char>());
            }
        }
    }
}
