/*
 * Runs a text query against per-document indexes and turns the hits into SearchResult lists.
 * SearchForAllMatches first tries the date, IBAN, amount and single-word indexes through
 * SearchAllIndexes. Only when that finds nothing does it fall back to phrase search for multi-word
 * queries, or else to matching the query against file names. Within one document,
 * AddToResultsByPage keeps one set of locations per page, drops any location already stored or
 * lying inside a stored rectangle, and records exact hits in a parallel set. File-name hits become
 * page-1 locations of type FileName, so they go through the same conversion as index hits, which
 * lists current-document results first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;

namespace IxdeLia.Index.Processor.Search
{
    /// <summary>
    /// Holds no per-search state, so the per-page sets and exact-match sets live only inside each
    /// SearchAllIndexes call.
    /// </summary>
    public class SearchService
    {
        /// <summary>
        /// Used as all four coordinate arguments of every file-name location, so those hits always
        /// carry the same fixed rectangle on page 1.
        /// </summary>
        private const int PIXELS_PER_CM = 28;
        private readonly PhraseSearchService phraseSearchService = new PhraseSearchService();

        /// <summary>
        /// Index hits win outright: phrase search and file-name search run only when
        /// SearchAllIndexes returns no locations, and the cancellation token reaches only the
        /// phrase search.
        /// </summary>
        public List<SearchResult> SearchForAllMatches(string query, IDocument currentDocument,
            List<IDocument> indexedDocuments, Dictionary<IDocument, IndexCollection> indexes,
            IComparer<string> fileNameComparer, CultureInfo userCulture, CancellationToken? cancellationToken)
        {
            // Path.GetFileName drops the directory, so documents are visited in the comparer's
            // order of bare, trimmed file names; both SearchAllIndexes and the phrase search
            // receive this order.
            var allDocumentsSorted = indexedDocuments
                .OrderBy(doc => Path.GetFileName(doc.FileName).Trim(), fileNameComparer).ToList();
            // The query keeps OriginalText for date, IBAN and amount parsing, and CleanedText and
            // Tokens for word, phrase and file-name matching.
            var searchQuery = new SearchQuery(query);
            var results = new List<SearchResult>();
            var (matchedIndexPositions, exactMatches) =
                SearchAllIndexes(indexes, searchQuery, allDocumentsSorted, userCulture);

            if (matchedIndexPositions.ToList().Count > 0)
            {
                // The exact-match set is rebuilt here with ToHashSet and no comparer, so its
                // lookup uses the default equality of IndexedLocation.
                results = FoundIndexesToSearchResult(matchedIndexPositions, exactMatches.ToHashSet(), currentDocument,
                    fileNameComparer);
                return results;
            }

            if (searchQuery.IsMultiWord())
            {
                var foundIndexes = phraseSearchService.FindPhrase(searchQuery.Tokens, currentDocument,
                    allDocumentsSorted, indexes, cancellationToken);
                // Every phrase hit is flagged exact and keeps the order returned by FindPhrase; it
                // is not split by current document.
                var foundSearchResults = FoundIndexesToSearchResult(foundIndexes, true);
                results.AddRange(foundSearchResults);
                return results;
            }

            // Reached only for queries the index pass did not match, for example Chinese or
            // Japanese text, which SearchAllIndexes never looks up as a word; here every document
            // is checked and no hit is marked exact.
            var filesFoundByName = FindMatchingFileNames(allDocumentsSorted, searchQuery.CleanedText);
            if (filesFoundByName is { Count: > 0 })
                results.AddRange(FoundIndexesToSearchResult(filesFoundByName, new HashSet<IndexedLocation>(),
                    currentDocument, fileNameComparer));


            return results;
        }

        /// <summary>
        /// Sorts hits by file name, page, Top and lower-cased text, then splits them into the
        /// current document and the rest. For example, with current document b.pdf and hits in
        /// a.pdf p1, b.pdf p2 and c.pdf p1, the output is b.pdf p2, a.pdf p1, c.pdf p1.
        /// </summary>
        private List<SearchResult> FoundIndexesToSearchResult(IEnumerable<IndexedLocation> foundIndexes,
            HashSet<IndexedLocation> exactMatches, IDocument document, IComparer<string> fileNameComparer)
        {
            var currentDocumentFilename = document.FileName;
            var isCurrentDocument = false;
            var resultsLocatedInCurrentDocuments = new List<SearchResult>();
            var resultsLocatedInOtherDocuments = new List<SearchResult>();
            foundIndexes = foundIndexes.OrderBy(s => Path.GetFileName(s.Document.FileName).Trim(), fileNameComparer)
                .ThenBy(s => s.PageNumber)
                .ThenBy(s => s.Top)
                .ThenBy(s => s.Text?.Trim().ToLower()).ToList();


            foreach (var foundDocumentIndex in foundIndexes)
            {
                // The current document is matched by FileName string equality, not by reference,
                // and the flag is reset at the end of each pass.
                if (foundDocumentIndex.Document.FileName == currentDocumentFilename) isCurrentDocument = true;
                var isExactMatch = exactMatches.Contains(foundDocumentIndex);

                if (isCurrentDocument)
                    resultsLocatedInCurrentDocuments.Add(new SearchResult(foundDocumentIndex.Document,
                        foundDocumentIndex.PageNumber, foundDocumentIndex.ToRectangleF(), foundDocumentIndex.Text,
                        isExactMatch, foundDocumentIndex.IndexType));
                else
                    resultsLocatedInOtherDocuments.Add(new SearchResult(foundDocumentIndex.Document,
                        foundDocumentIndex.PageNumber, foundDocumentIndex.ToRectangleF(), foundDocumentIndex.Text,
                        isExactMatch, foundDocumentIndex.IndexType));

                isCurrentDocument = false;
            }

            resultsLocatedInCurrentDocuments.AddRange(resultsLocatedInOtherDocuments);
            return resultsLocatedInCurrentDocuments;
        }

        /// <summary>
        /// Each inner list is one phrase occurrence; its rectangle is the union of the word
        /// rectangles, and its text is the words joined by single spaces. Document, page and type
        /// come from the first word, so an inner list must not be empty.
        /// </summary>
        private List<SearchResult> FoundIndexesToSearchResult(
            List<List<IndexedLocation>> foundIndexes, bool exactMatch)
        {
            var searchResult = new List<SearchResult>();

            foreach (var match in foundIndexes)
            {
                var boundingRect = RectangleFUtils.Union(match.Select(i => i.ToRectangleF()));

                searchResult.Add(new SearchResult(match.First().Document, match.First().PageNumber, boundingRect,
                    string.Join(" ", match.Select(w => w.Text)), exactMatch, match.First().IndexType));
            }

            return searchResult;
        }

        private List<IndexedLocation> FindMatchingFileNames(List<IDocument> documents, string cleanedQuery)
        {
            return CreateFilenameIndexedLocationsForDocuments(documents
                .Where(doc => MatchFilename(doc, cleanedQuery)));
        }

        /// <summary>
        /// An empty cleaned query never matches, because an empty string is contained in every
        /// name. Otherwise the bare file name is cleaned and lower-cased, then searched for the
        /// query as a substring.
        /// </summary>
        private bool MatchFilename(IDocument document, string cleanedQuery)
        {
            if (string.IsNullOrEmpty(cleanedQuery))
                return false;
            return Path.GetFileName(document.FileName)
                .RemoveSpecialCharactersAndLowerCase(true).Contains(cleanedQuery);
        }

        /// <summary>
        /// Deduplication only checks locations already stored, so order matters. A location first
        /// stored as non-exact stays non-exact if it comes again as exact, and a larger rectangle
        /// added later is kept alongside smaller ones stored earlier.
        /// </summary>
        private void AddToResultsByPage(Dictionary<int, HashSet<IndexedLocation>> resultsByPage,
            Dictionary<int, HashSet<IndexedLocation>> exactMatchesByPage, IEnumerable<IndexedLocation> itemsToAdd,
            bool exactMatch)
        {
            foreach (var location in itemsToAdd)
            {
                var pageNumber = location.PageNumber;
                CreateHashSetsForPageIfDoesNotExist(resultsByPage, exactMatchesByPage, pageNumber, exactMatch);

                if (resultsByPage[pageNumber].Contains(location))
                    continue;
                // A location is skipped when an earlier one on the page contains its rectangle; a
                // hit at (10,5,30,10) inside a stored (0,0,100,20) is dropped, and so is an
                // identical rectangle.
                if (resultsByPage[pageNumber].Any(x => Contains(x, location))) continue;

                if (exactMatch)
                    exactMatchesByPage[pageNumber].Add(location);
                resultsByPage[pageNumber].Add(location);
            }
        }

        private void CreateHashSetsForPageIfDoesNotExist(Dictionary<int, HashSet<IndexedLocation>> resultsByPage,
            Dictionary<int, HashSet<IndexedLocation>> exactMatchesByPage, int pageNumber, bool exactMatch)
        {
            if (!resultsByPage.ContainsKey(pageNumber))
                resultsByPage[pageNumber] = new HashSet<IndexedLocation>(new IndexedLocationCustomComparer());

            // The exact set for a page is created only on an exact add, which is the only case
            // where AddToResultsByPage writes to it.
            if (exactMatch)
                if (!exactMatchesByPage.ContainsKey(pageNumber))
                    exactMatchesByPage[pageNumber] = new HashSet<IndexedLocation>(new IndexedLocationCustomComparer());
        }

        private bool Contains(IndexedLocation a, IndexedLocation b)
        {
            // Interface operands make this a reference comparison of documents;
            // RectangleF.Contains is true only when b lies fully inside a, edges included.
            if (a.Document == b.Document && a.PageNumber == b.PageNumber)
                return a.ToRectangleF().Contains(b.ToRectangleF());
            return false;
        }

        private (List<IndexedLocation> matchedIndexPositions, HashSet<IndexedLocation> exactMatches) SearchAllIndexes(
            Dictionary<IDocument, IndexCollection> indexes, SearchQuery query, List<IDocument> documents,
            CultureInfo userCulture)
        {
            List<IndexedLocation> matchedIndexPositions = new();
            HashSet<IndexedLocation> exactMatches = new(new IndexedLocationCustomComparer());
            foreach (var doc in documents)
            {
                // The dictionary indexer throws if a document in the list has no entry in indexes.
                var index = indexes[doc];
                var resultsByPage = new Dictionary<int, HashSet<IndexedLocation>>();
                var exactMatchesByPage = new Dictionary<int, HashSet<IndexedLocation>>();

                // A date key counts as a partial match when its culture-formatted text contains
                // the formatted reference date; an equal key is exact.
                if (DateTime.TryParse(query.OriginalText, out var referenceDate) || DateIndex.TryParseWrittenMonthString(query.OriginalText, out referenceDate, userCulture))
                    foreach (var kvp in index.DateIndex.Index)
                    {
                        var isExactMatch = kvp.Key.Equals(referenceDate);
                        if (!isExactMatch && !kvp.Key.ToString(userCulture).Contains(referenceDate.ToString(userCulture)))
                            continue;
                        var itemsToAdd = kvp.Value;
                        AddToResultsByPage(resultsByPage, exactMatchesByPage, itemsToAdd, isExactMatch);
                    }

                string summerizedIban = null;
                // Spaces are removed before validation, and ValidateIban fills summerizedIban,
                // which is then matched against keys by equality (exact) or substring (partial).
                if (IbanIndex.ValidateIban(query.OriginalText.Replace(" ", ""), ref summerizedIban))
                {
                    foreach (var kvp in index.IbanIndex.Index)
                    {
                        var isExactMatch = kvp.Key.Equals(summerizedIban);
                        if (!kvp.Key.Equals(summerizedIban) && !kvp.Key.Contains(summerizedIban)) continue;

                        var itemsToAdd = kvp.Value;
                        AddToResultsByPage(resultsByPage, exactMatchesByPage, itemsToAdd, isExactMatch);
                    }
                }

                // Amounts follow the date pattern: an equal key is exact, and a key whose
                // culture-formatted text contains the formatted amount is partial.
                if (Utils.Formatter.TryParseInvariantCurrency(query.OriginalText, userCulture, out var amount))
                    foreach (var kvp in index.AmountIndex.Index)
                    {
                        var isExactMatch = kvp.Key.Equals(amount);
                        if (!kvp.Key.Equals(amount) &&
                            !kvp.Key.ToString(userCulture).Contains(amount.ToString(userCulture)))
                            continue;
                        var itemsToAdd = kvp.Value;
                        AddToResultsByPage(resultsByPage, exactMatchesByPage, itemsToAdd, isExactMatch);
                    }

                if (!string.IsNullOrEmpty(query.CleanedText) && !query.ChineseOrJapanese && query.IsSingleWord())
                {
                    var singleWord = query.CleanedText;
                    // An exact word key with a non-empty list makes this document's result exact
                    // only; the substring scan and the file-name check below run only when that
                    // lookup fails.
                    if (index.StringIndex.Index.ContainsKey(singleWord) &&
                        index.StringIndex.Index[singleWord].Count > 0)
                    {
                        var itemsToAdd = index.StringIndex.Index[singleWord];
                        AddToResultsByPage(resultsByPage, exactMatchesByPage, itemsToAdd, true);
                    }
                    else
                    {
                        foreach (var key in index.StringIndex.Index.Keys.Where(key => key.Contains(singleWord)))
                        {
                            var itemsToAdd = index.StringIndex.Index[key];
                            AddToResultsByPage(resultsByPage, exactMatchesByPage, itemsToAdd, false);
                        }

                        // Only this pass's document is checked: the per-page sets are made anew
                        // for each document, so checking every document on every pass would list
                        // each file name hit once per document searched.
                        var locationsWhereQueryMatchesFilename =
                            CreateFilenameIndexedLocationsForDocuments(new[] { doc }
                                .Where(d => MatchFilename(d, singleWord)));


                        AddToResultsByPage(resultsByPage, exactMatchesByPage, locationsWhereQueryMatchesFilename,
                            true);
                    }
                }
                // Each document's page sets are flattened into the running list, and the exact set
                // is rebuilt with the custom comparer after every document.
                matchedIndexPositions.AddRange(resultsByPage.Values.SelectMany(x => x));
                exactMatches = exactMatches.Concat(exactMatchesByPage.Values.SelectMany(x => x)).ToHashSet(new IndexedLocationCustomComparer());
            }

            return (matchedIndexPositions, exactMatches);
        }


        private List<IndexedLocation> CreateFilenameIndexedLocationsForDocuments(IEnumerable<IDocument> docs)
        {
            // A null sequence yields an empty list instead of null.
            return docs?.Select(CreateFilenameIndexedLocationForDocument).ToList() ?? new List<IndexedLocation>();
        }

        private IndexedLocation CreateFilenameIndexedLocationForDocument(IDocument doc)
        {
            // The location's text is the bare file name, so it sorts and displays like a word hit
            // on page 1.
            return new IndexedLocation(doc, 1, PIXELS_PER_CM, PIXELS_PER_CM, PIXELS_PER_CM, PIXELS_PER_CM,
                IndexType.FileName) { Text = Path.GetFileName(doc.FileName) };
        }
    }
}
