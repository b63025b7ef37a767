using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace IxdeLia.Index.Processor.Search
{
    public class PhraseSearchService
    {
        /// <summary>
        /// Finds the phrase using the words and locates the index in the allDocuments list that traverses in <br />
        /// a circular manner starting at the index of the active document.
        /// </summary>
        /// <param name="words"></param>
        /// <param name="activeDocument"></param>
        /// <param name="allDocuments"></param>
        /// <param name="indexes"></param>
        /// <returns>List of list of indexed locations representing each phrase, where each item in the 2D list represents the location of that specific word.</returns>
        public List<List<IndexedLocation>> FindPhrase(string[] words, IDocument activeDocument, List<IDocument> allDocuments, Dictionary<IDocument, IndexCollection> indexes, CancellationToken? cancellationToken)
        {
            if (activeDocument == null) throw new ArgumentNullException(nameof(activeDocument));
            if (allDocuments == null) throw new ArgumentNullException(nameof(allDocuments));
            if (indexes == null) throw new ArgumentNullException(nameof(indexes));
            var result = new List<List<IndexedLocation>>();
            int indexOfCurrentDocumentInDocuments = allDocuments.IndexOf(activeDocument);
            if (indexOfCurrentDocumentInDocuments == -1)
                return result;

            bool isRTL = StringUtils.IsRightToLeft(words);
            if (isRTL)
                Array.Reverse(words);

            try
            {
                for (int i = 0, currentWord = 0; i < allDocuments.Count; i++)
                {
                    cancellationToken?.ThrowIfCancellationRequested();
                    //Circle around the list.
                    var currentIndex = allDocuments[(indexOfCurrentDocumentInDocuments + i) % allDocuments.Count];
                    var indexedLocationOfFirstWord = GetIndexForString(words[0], indexes[currentIndex]);
                    if (indexedLocationOfFirstWord != null)
                    {
                        while (currentWord < indexedLocationOfFirstWord.Count)
                        {
                            var firstWordLocation = indexedLocationOfFirstWord[currentWord++];
                            if (TryBuildPhrase(firstWordLocation, words, out var locations))
                            {
                                if (isRTL)
                                    locations.Reverse();
                                result.Add(locations);
                            }
                        }
                    }
                    currentWord = 0;
                }
            }
            catch
            {
                //we can fail here because the search is run on another thread
                //so a cancellation can destroy this collection in the middle
                //simply swallow the exception because there is nothing to fix
            }

            return result;
        }

        /// <summary>
        /// Tries building a phrase by comparing each word to its word location
        /// </summary>
        /// <param name="firstWord"></param>
        /// <param name="words"></param>
        /// <param name="phrase"></param>
        /// <returns></returns>
        private bool TryBuildPhrase(IndexedLocation firstWord, string[] words, out List<IndexedLocation> phrase)
        {
            phrase = null;
            var currentWord = firstWord;
            for (int wordIndex = 0; wordIndex < words.Length; wordIndex++)
            {
                if (currentWord != null && GetFirstWordInLowerCaseWithoutSpecialCharacters(ref currentWord) == words[wordIndex])
                {
                    phrase = phrase ?? new List<IndexedLocation>();
                    phrase.Add(currentWord);
                }
                else
                {
                    return false;
                }

                currentWord = currentWord?.Next;
            }

            return true;
        }

        /// <summary>
        /// Used to get the first previous or following words in the document.
        /// </summary>
        /// <param name="currentIndex"></param>
        /// <returns></returns>
        private string GetFirstWordInLowerCaseWithoutSpecialCharacters(ref IndexedLocation currentIndex)
        {
            var formattedWord = StringUtils.RemoveSpecialCharactersAndLowerCase(currentIndex.Text);
            while (formattedWord == string.Empty)
            {
                currentIndex = currentIndex.Next;
                if (currentIndex == null) { break; }
                formattedWord = StringUtils.RemoveSpecialCharactersAndLowerCase(currentIndex.Text);
            }

            return formattedWord;
        }

        private List<IndexedLocation> GetIndexForString(string inputString, IndexCollection indexes)
        {
            if (indexes.StringIndex.Index.TryGetValue(inputString, out var list) && list.Any())
            {
                return list.ToList();
            }
            return null;
        }
    }
}
