using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Interfaces;
using QualeZo.Indexes;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using IDocument = QualeZo.Models.Documents.IDocument;
using Document = QualeZo.Models.Document;

namespace QualeZo.Services
{
    public static class ComparisonService
    {
        public static VersionComparisonResults CompareDocumentsAzure(
            IDocument oldDocument,
            IDocument newDocument,
            IEnumerable<IAzurePage> azurePagesInOldDocument,
            IEnumerable<IAzurePage> azurePagesInNewDocument,
            IReadingOrderService readingOrderService,
            CancellationToken? cancellationToken = null,
            DelegateService.SetStringValueDelegate? setProgressBarText = null)
        {
            setProgressBarText?.Invoke("Parsing text ordering...");
            var oldWordsInReadingOrder = readingOrderService.ConvertAndSortAzurePagesInReadingOrder(oldDocument, azurePagesInOldDocument);
            var newWordsInReadingOrder = readingOrderService.ConvertAndSortAzurePagesInReadingOrder(newDocument, azurePagesInNewDocument);
            return CompareSortedWords(oldDocument, newDocument, oldWordsInReadingOrder, newWordsInReadingOrder, cancellationToken, setProgressBarText);
        }

        public static VersionComparisonResults CompareDocuments(
            IDocument oldDocument,
            IDocument newDocument,
            IEnumerable<IndexedLocation> wordsInOldDocument,
            IEnumerable<IndexedLocation> wordsInNewDocument,
            IReadingOrderService readingOrderService,
            CancellationToken? cancellationToken = null,
            DelegateService.SetStringValueDelegate? setProgressBarText = null)
        {
            setProgressBarText?.Invoke("Retrieving text from index...");
            var oldWordsInReadingOrder = readingOrderService.SortIndexedLocationsInReadingOrder(oldDocument, wordsInOldDocument);
            var newWordsInReadingOrder = readingOrderService.SortIndexedLocationsInReadingOrder(newDocument, wordsInNewDocument);

            return CompareSortedWords(oldDocument, newDocument, oldWordsInReadingOrder, newWordsInReadingOrder, cancellationToken, setProgressBarText);
        }

        /// <summary>
        /// Compares two lists of words, to generate a list of changes between those lists.
        /// Implements Longest Common Subsequence to solve: https://en.wikipedia.org/wiki/Longest_common_subsequence
        /// </summary>
        /// <param name="oldWordsInReadingOrder">List of words from old document, in reading order.</param>
        /// <param name="newWordsInReadingOrder">List of words from new document, in reading order.</param>
        private static VersionComparisonResults CompareSortedWords(IDocument oldDocument, 
            IDocument newDocument,
            IReadOnlyList<IndexedLocation> oldWordsInReadingOrder,
            IReadOnlyList<IndexedLocation> newWordsInReadingOrder,
            CancellationToken? cancellationToken = null,
            DelegateService.SetStringValueDelegate? setProgressBarText = null)
        {
            // This is a pseudo match on page 1 at zero position in both documents. Changed words
            // that come before any matched word are anchored to it.
            var startOfFile = new LcsTuple(
                new IndexedLocation(oldDocument, 1, 0, 0, 1, 1, IndexType.String),
                new IndexedLocation(newDocument, 1, 0, 0, 1, 1, IndexType.String));

            var (lcs, nearestLcsLocation) = RunLcsAlgorithm(
                oldWordsInReadingOrder,
                newWordsInReadingOrder,
                startOfFile,
                cancellationToken,
                setProgressBarText);

            setProgressBarText?.Invoke("Preparing list of changes for display...");
            // From here on, the dictionary maps each changed word to the last matched tuple that
            // precedes it in its own document. That tuple is the key used for grouping and
            // sorting.
            var (changes, indexedLocationsInLcs) = GetChangesFromLcs(oldWordsInReadingOrder, newWordsInReadingOrder, nearestLcsLocation, startOfFile);

            // The order of these steps matters. Merging deletes the locations of absorbed changes
            // from the dictionary, and sorting then looks up only the locations of the changes
            // that survived.
            changes = RemoveMistakesFromChanges(changes, indexedLocationsInLcs);
            changes = MergeChanges(changes, indexedLocationsInLcs, oldDocument, newDocument);
            changes = SortChangesByLcsLocation(changes, lcs, indexedLocationsInLcs);

            return new VersionComparisonResults
            {
                Changes = changes,
                NearestLcsTuple = indexedLocationsInLcs,
                LongestCommonSubsequence = lcs,
                BaseDocument = oldDocument,
                ComparedDocument = newDocument,
            };
        }

        /// <summary>
        /// stacksByIndex keys are subsequence lengths. The stack stored under k holds one chain of
        /// k matched tuples, with the most recent tuple on top.
        /// </summary>
        private static void InsertInStacksByIndex(Dictionary<int, Stack<LcsTuple>> stacksByIndex, LcsTuple newTuple, int k)
        {
            // Our base case for Lcs length is 1, at which point we're just at the start of the file
            // We want to start at 0, which is the 0th index
            if (k == 1)
            {
                stacksByIndex[k] = new Stack<LcsTuple>();
                stacksByIndex[k].Push(newTuple);
                return;
            }

            // This is the key step that speeds up the typical Lcs algorithm
            // Because we're iterating through the list one by one and matching against the longest Lcs possible,
            // we have k-1 locations of stacks likely (node 2's stack starts at -1, node 3's stack starts at -2, etc)
            // So we should check if we can re-use the node 1's stack.
            // The lcsAscendingLengths valus is necessary to differentiate locations between a) 1stack for nodes 1 and 2, using 
            // an optimal value of node 1's vs b) 1 stack for solely node 2, using a stack copied up from node 1's.
            if (stacksByIndex.ContainsKey(k - 1))
            {
                // The length k - 1 chain is extended in place and moved to key k, so it is no
                // longer reachable under k - 1. For example, a 2-tuple stack at key 2 becomes a
                // 3-tuple stack at key 3.
                stacksByIndex[k - 1].Push(newTuple);
                stacksByIndex[k] = stacksByIndex[k - 1];
                stacksByIndex.Remove(k - 1);
                return;
            }

            // We collided!
            if (stacksByIndex.ContainsKey(k))
            {
                // A chain of this length already exists, so its last tuple is replaced by the new
                // one, which ends at an earlier new index.
                stacksByIndex[k].Pop();
                stacksByIndex[k].Push(newTuple);
                return;
            }

            // Now we need to find the next "highest" node to see how far down we need to pop
            var nextHighestIndex = AlgorithmUtils.BinarySearchNextHighest(stacksByIndex.Keys.OrderBy(i => i).ToArray(), k);
            // The chain is cloned rather than shared, so popping here does not shorten the longer
            // chain still stored under nextHighestIndex.
            var newStack = CloneStack(stacksByIndex[nextHighestIndex]);
            for (var i = nextHighestIndex - k; i >= 0; i--)
            {
                newStack.Pop();
            }

            // Now push the new tuple onto the stack, before storing in the dict
            newStack.Push(newTuple);
            stacksByIndex[k] = newStack;
        }

        private static (List<LcsTuple>, Dictionary<IndexedLocation, LcsTuple>) ExtractLcsTupleInfoFromThresholds(
            Dictionary<int, Stack<LcsTuple>> stacksByIndex,
            int[] thresholds,
            int maxLcsLength,
            LcsTuple startOfFileTuple
        )
        {
            var nearestLcsLocation = new Dictionary<IndexedLocation, LcsTuple>();
            var lcsList = new List<LcsTuple>();
            // Start at the end of the list, and go backwards until we find an index where it is less than our max.
            int i = 0;
            // maxLcsLength is the sentinel minus one here, so this finds the highest length whose
            // threshold was ever set, which is the length of the longest subsequence.
            for (i = thresholds.Length - 1; i >= 0; i--)
            {
                if (thresholds[i] <= maxLcsLength)
                {
                    break;
                }
            }

            // In the event that we didn't find anything for thresholds
            if (i > 0)
            {
                // Enumerating a Stack yields the top first, which is the last match in reading
                // order. Both the old and the new location map to the tuple, so either side can
                // look up its anchor.
                foreach (var tuple in stacksByIndex[i])
                {
                    nearestLcsLocation[tuple.OldIndexedLocation] = tuple;
                    nearestLcsLocation[tuple.NewIndexedLocation] = tuple;
                    lcsList.Add(tuple);
                }

                // Since we were iterating through, and added tuples to the front, we need to reverse
                lcsList.Reverse();
            }

            // Since we will never add start of the file when matching on 2 or more words,
            // we need to manually add in here for a consistent experience.
            lcsList.Insert(0, startOfFileTuple);

            return (lcsList, nearestLcsLocation);
        }

        private static (List<LcsTuple>, Dictionary<IndexedLocation, LcsTuple>) RunLcsAlgorithm(
            IReadOnlyList<IndexedLocation> oldWords,
            IReadOnlyList<IndexedLocation> newWords,
            LcsTuple startOfFileTuple,
            CancellationToken? cancellationToken = null,
            DelegateService.SetStringValueDelegate? setProgressBarText = null)
        {
            // Create records of where words are at
            var wordLocationDictionary = GetWordLocationDictionary(newWords);

            // This enables us to cancel the divergence modal, when it seems to get stuck
            cancellationToken?.ThrowIfCancellationRequested();

            // This holds one stack for each length of Lcs.
            var stacksByIndex = new Dictionary<int, Stack<LcsTuple>>();

            // This marks where each node belongs, with the thresholds array.
            // ie. lcs.Length = 1, it belongs at node 0
            // this marks the furthest node we've reached for each lcs.Length, to ensure ascending order.
            var lengthOfLongestWordList = Math.Max(oldWords.Count, newWords.Count);
            // thresholds[k] holds the smallest index in newWords at which a common subsequence of
            // length k has been found to end so far. Each slot starts at lengthOfLongestWordList +
            // 1, which marks a length as not reached yet. No real index can hit that value, so the
            // search below always stops at the first unreached slot.
            var thresholds = new int[lengthOfLongestWordList + 1];
            for (var i = 0; i <= lengthOfLongestWordList; i++)
            {
                thresholds[i] = lengthOfLongestWordList + 1;
            }

            // Slot 0 is never compared, because the search pre-increments j before reading
            // thresholds. It only keeps the array aligned so that the slot index equals the
            // subsequence length.
            thresholds[0] = 0;

            // This first loop iterates through the oldDocument's list of words. We take matches in the oldDocument,
            // and see how they match to that word in the new document.
            for (var i = 0; i < oldWords.Count; i++)
            {
                if (i % 100 == 0)
                {
                    // Integer division makes this a whole percentage, and it is refreshed every
                    // 100 old words.
                    setProgressBarText?.Invoke($"Calculating list of changes: {100 * i / oldWords.Count}%...");
                }
                // This enables us to cancel the divergence modal, when it seems to get stuck
                cancellationToken?.ThrowIfCancellationRequested();

                var oldWord = oldWords[i].Text;
                if (wordLocationDictionary.ContainsKey(oldWord))
                {
                    var previousNode = -1;
                    var j = 0;
                    // The newDocument may have multiple of the same word, so we also iterate through the corresponding list. In the terminology
                    // of the LCS algorithm, this would be the 'newIndex' / j.
                    foreach (var newIndexInRelevantWords in wordLocationDictionary[oldWord])
                    {
                        // Skip when i > j for locations of the corresponding word.
                        if (newIndexInRelevantWords > previousNode)
                        {


                            // If we're going in here, we haven't found a viable threshold for the new index yet, and need to search
                            while (newIndexInRelevantWords > thresholds[++j])
                            {
                            }

                            // This will also eliminate where previous node found - ensuring ascending order.
                            // This way we also avoid searching twice.
                            if (newIndexInRelevantWords != thresholds[j])
                            {
                                InsertInStacksByIndex(stacksByIndex, new LcsTuple(oldWords[i], newWords[newIndexInRelevantWords]), j);
                                // The threshold being replaced is kept so that later occurrences
                                // of this word at or before it are skipped by the check above.
                                previousNode = thresholds[j];
                                thresholds[j] = newIndexInRelevantWords;
                            }
                        }
                    }
                }
            }

            return ExtractLcsTupleInfoFromThresholds(stacksByIndex, thresholds, lengthOfLongestWordList, startOfFileTuple);
        }

        private static List<Change> SortChangesByLcsLocation(List<Change> changes, List<LcsTuple> lcs, Dictionary<IndexedLocation, LcsTuple> nearestLcsLocation)
        {
            var lcsIndexes = new Dictionary<LcsTuple, int>();
            for (var i = 0; i < lcs.Count; i++)
            {
                lcsIndexes[lcs[i]] = i;
            }

            // Changes are sorted by the position of their anchor in the subsequence. Changes that
            // share an anchor are then ordered by the value of their ChangeType.
            changes = changes.OrderBy(c => lcsIndexes[nearestLcsLocation[c.Location]]).ThenBy(c => c.Type).ToList();
            return changes;
        }

        private static List<Change> MergeChanges(List<Change> changes, Dictionary<IndexedLocation, LcsTuple> nearestLcsLocation, IDocument oldDocument, IDocument newDocument)
        {
            if (changes.Count == 0)
            {
                return changes;
            }

            // Each document is merged separately, and its changes are grouped by anchor tuple, so
            // one group is the text between two consecutive matches.
            var oldChanges =
                from change in changes
                    where change.Location.Document == oldDocument
                    group change by nearestLcsLocation[change.Location] into cs
                    from merged in MergeChangesIntoOnePerPage(cs, nearestLcsLocation)
                    select merged;

            var newChanges =
                    from change in changes
                where change.Location.Document == newDocument
                group change by nearestLcsLocation[change.Location] into cs
                from merged in MergeChangesIntoOnePerPage(cs, nearestLcsLocation)
                select merged;

            return oldChanges.Concat(newChanges).ToList();
        }

        private static IEnumerable<Change> MergeChangesIntoOnePerPage(IEnumerable<Change> changes, Dictionary<IndexedLocation, LcsTuple> nearestLcsLocation)
        {
            if (!changes.Any())
            {
                // Groups produced by group-by are never empty, so this only fires for direct
                // callers.
                throw new ArgumentException("changes cannot be empty.");
            }

            if (changes.Count() == 1)
            {
                return changes;
            }

            // Merge changes together, per page number
            return changes.GroupBy(c => c.Location.PageNumber).Select(grouped => MergeChangesToOne(grouped, nearestLcsLocation));
        }

        private static Change MergeChangesToOne(IGrouping<int, Change> changes, Dictionary<IndexedLocation, LcsTuple> nearestLcsLocation)
        {
            var sortedLines = changes
                .Select(c => (c, c.Location.ToRectangleF()))
                .GroupLocationsByLine(false)
                .Select(line =>
                {
                    // The first change on each line absorbs the text and the union rectangle of
                    // the whole line. The locations of the other changes are dropped from the
                    // dictionary because those changes disappear.
                    line[0].Item1.Text = string.Join(" ", line.Select(tuple => tuple.Item1.Text));
                    line[0].Item1.Location.Left = line.Min(tuple => tuple.Item1.Location.Left);
                    line[0].Item1.Location.Top = line.Min(tuple => tuple.Item1.Location.Top);
                    line[0].Item1.Location.Width = line.Max(tuple => tuple.Item1.Location.Right) - line[0].Item1.Location.Left;
                    line[0].Item1.Location.Height = line.Max(tuple => tuple.Item1.Location.Bottom) - line[0].Item1.Location.Top;
                    foreach (var tuple in line.Skip(1))
                    {
                        nearestLcsLocation.Remove(tuple.Item1.Location);
                    }
                    return line[0];
                })
                .OrderBy(line => line.Item2.Top)
                .ToList();

            // Merge all lines to one change object
            foreach (var line in sortedLines.Skip(1))
            {
                sortedLines[0].Item1.Text += " " + line.Item1.Text;
                // The first line's location keeps its own box, and every further line adds its box
                // as a sub-change. For example, a change spanning three lines ends with two
                // SubChanges.
                sortedLines[0].Item1.SubChanges.Add(line.Item1.Location);
                nearestLcsLocation.Remove(line.Item1.Location);

            }

            return sortedLines[0].Item1;
        }

        private static List<Change> RemoveOverlapsFromChanges(List<Change> changes)
        {
            var newChanges = new List<Change>();
            var changeCount = changes.Count;
            var alreadyAdded = new HashSet<Change>();

            for (var i = 0; i < changeCount; i++)
            {
                var change = changes[i];
                var includeChange = true;

                // A change marked by an earlier partner is skipped entirely and is not compared
                // again.
                if (!alreadyAdded.Contains(change))
                {
                    for (var j = i + 1; j < changeCount; j++)
                    {
                        var otherChange = changes[j];

                        // An added and a removed word with the same text that overlap by the 0.8
                        // threshold are treated as one unchanged word. The later change is marked
                        // so it is skipped, and the current change is not added, so both are
                        // dropped.
                        if (change.Type != otherChange.Type && change.Location.Text == otherChange.Location.Text
                                && change.Location.OverlapsIndexedLocation(otherChange.Location, 0.8f, true))
                        {
                            alreadyAdded.Add(otherChange);
                            includeChange = false;
                        }
                    }

                    if (includeChange)
                    {
                        newChanges.Add(change);
                    }
                }
            }

            return newChanges;
        }

        private static bool ListOfChangesIsHyphenation(List<Change> changes)
        {
            var hasAdded = false;
            var hasRemoved = false;
            foreach (var change in changes)
            {
                if (change.Type == ChangeType.ADDED)
                {
                    hasAdded = true;
                }
                else if (change.Type == ChangeType.REMOVED)
                {
                    hasRemoved = true;
                }
            }

            // A group that has only additions or only removals is always a real change.
            if(!hasAdded || !hasRemoved)
            {
                return false;
            }

            // Hyphenation only counts as a mistake when the joined texts have equal length and,
            // once dashes are removed, one text contains the other. For example, removed "co-op"
            // and added "coop-" both become "coop".
            var addedText = string.Join("", changes.Where(c => c.Type == ChangeType.ADDED).Select(c => c.Location.Text));
            var removedText = string.Join("", changes.Where(c => c.Type == ChangeType.REMOVED).Select(c => c.Location.Text));

            if(addedText.Length != removedText.Length)
            {
                return false;
            }

            var newText = StringUtils.RemoveDashes(addedText);
            var oldText = StringUtils.RemoveDashes(removedText);

            return newText.Contains(oldText) || oldText.Contains(newText);
        }

        private static List<Change> RemoveHyphenationOnlyFromChanges(List<Change> changes, Dictionary<IndexedLocation, LcsTuple> nearestLcsLocation)
        {
            var changesByLcs = DictionaryUtils.CreateDictOfLists(changes, c => nearestLcsLocation.ContainsKey(c.Location) ? nearestLcsLocation[c.Location] : null);
            var newChanges = new List<Change>();
            foreach (var changesList in changesByLcs.Values)
            {
                if (!ListOfChangesIsHyphenation(changesList))
                {
                    newChanges.AddRange(changesList);
                }
            }
            return newChanges;
        }

        private static List<Change> RemoveMistakesFromChanges(List<Change> changes, Dictionary<IndexedLocation, LcsTuple> nearestLcsLocation)
        {
            var newChanges = new List<Change>();
            // Overlap and hyphenation checks are done per page, so words on different pages are
            // never paired.
            var changesByPage = DictionaryUtils.CreateDictOfLists(changes, c => c.Location.PageNumber);
            foreach (var changeList in changesByPage.Values)
            {
                // Some issues if we don't remove overlaps, like closely-placed letters
                var changeListWithoutOverlaps = RemoveOverlapsFromChanges(changeList);

                // Sometimes old and new documents have 1 hyphen different, so let's clear that out
                var changesWithoutHyphenation = RemoveHyphenationOnlyFromChanges(changeListWithoutOverlaps, nearestLcsLocation);

                newChanges.AddRange(changesWithoutHyphenation);
            }

            return newChanges;
        }

        private static (List<Change>, Dictionary<IndexedLocation, LcsTuple>) GetChangesFromLcs(
            IReadOnlyList<IndexedLocation> oldWords,
            IReadOnlyList<IndexedLocation> newWords,
            Dictionary<IndexedLocation, LcsTuple> indexedLocationsInLcs,
            LcsTuple startOfFile)
        {
            // This dictionary will collect not just changes in LCS, but all changes, and how they are related to changes in LCS
            var nearestLcsLocation = new Dictionary<IndexedLocation, LcsTuple>();
            // Added changes are listed before removed ones here, but the final order is set later
            // by SortChangesByLcsLocation.
            var changes = ExtractChangesFromWords(newWords, indexedLocationsInLcs, nearestLcsLocation, startOfFile, ChangeType.ADDED);
            changes.AddRange(ExtractChangesFromWords(oldWords, indexedLocationsInLcs, nearestLcsLocation, startOfFile, ChangeType.REMOVED));

            return (changes, nearestLcsLocation);
        }

        private static List<Change> ExtractChangesFromWords(IReadOnlyList<IndexedLocation> wordList, Dictionary<IndexedLocation, LcsTuple> indexedLocationsInLcs, Dictionary<IndexedLocation, LcsTuple> nearestLcsLocation, LcsTuple startOfFileTuple, ChangeType changeType)
        {
            var changes = new List<Change>();
            IndexedLocation? previousWord = null;
            foreach (var wordInList in wordList)
            {
                if (!indexedLocationsInLcs.ContainsKey(wordInList))
                {
                    changes.Add(new Change(wordInList, changeType, wordInList.Text));

                    // Assign the nearestLcsLocation
                    if (previousWord != null)
                    {
                        // previousWord is the most recent word that is in the subsequence, so its
                        // tuple is the nearest match before this change.
                        nearestLcsLocation[wordInList] = indexedLocationsInLcs[previousWord];
                    }
                    else
                    {
                        nearestLcsLocation[wordInList] = startOfFileTuple;
                    }
                }
                else
                {
                    previousWord = wordInList;
                }
            }

            return changes;
        }

        /// <summary>
        /// Copies a stack as a new Stack.
        /// A special method is required because constructing a Stack from another Stack
        /// reverses the order of its elements.
        /// </summary>
        /// <typeparam name="T">Type of the Stack's elements.</typeparam>
        /// <param name="originalStack">The original Stack to be copied.</param>
        /// <returns>A new stack with the same elements as the original stack.</returns>
        private static Stack<T> CloneStack<T>(Stack<T> originalStack)
        {
            // Stack.CopyTo writes the top element first. Reversing the array makes the constructor
            // push the bottom element first, so the copy keeps the original order.
            var elements = new T[originalStack.Count];
            originalStack.CopyTo(elements, 0);
            Array.Reverse(elements);
            return new Stack<T>(elements);
        }

        /// <summary>
        /// Create a dictionary of all the words in a file, mapped to all of the indexes in the file they occur at.
        /// </summary>
        /// <param name="words">The words we're searching through</param>
        /// <returns>A dictionary of all the words in a file, mapped to all of the indexes in the file they occur at.</returns>
        private static Dictionary<string, List<int>> GetWordLocationDictionary(IReadOnlyList<IndexedLocation> words)
        {
            var wordDictionary = new Dictionary<string, List<int>>();
            // This loop builds a lookup dictionary for newWords
            for (var i = 0; i < words.Count; ++i)
            {
                var word = words[i].Text;
                // Indices are added while counting upward, so each list is in ascending order of
                // position in newWords.
                wordDictionary.UpsertElement(word, i);
            }

            return wordDictionary;
        }

        private static (List<IndexedLocation>, List<IndexedLocation>) GetWordsInReadingOrder(IIndexController indexController, Document oldDocument, Document newDocument)
        {
            var oldAllWords = indexController.GetStrings(oldDocument).SelectMany(kvp => kvp.Value).ToList();
            var newAllWords = indexController.GetStrings(newDocument).SelectMany(kvp => kvp.Value).ToList();

            // Reading order here is page, then top edge, then right edge.
            var oldWordsInReadingOrder = oldAllWords.OrderBy(b => b.PageNumber)
                .ThenBy(b => b.ToRectangleF().Top).ThenBy(b => b.ToRectangleF().Right).ToList();

            var newWordsInReadingOrder = newAllWords.OrderBy(b => b.PageNumber)
                .ThenBy(b => b.ToRectangleF().Top).ThenBy(b => b.ToRectangleF().Right).ToList();

            return (oldWordsInReadingOrder, newWordsInReadingOrder);
        }

        public static int GetNumberOfChanges(
            Document oldDocument,
            Document newDocument,
            IIndexController indexController,
            CancellationToken cancellationToken)
        {
            // Retrieve the words in reading order
            var (oldWordsInReadingOrder, newWordsInReadingOrder) = GetWordsInReadingOrder(indexController, oldDocument, newDocument);

            var wordLocationDictionary = GetWordLocationDictionary(newWordsInReadingOrder);

            // This enables us to cancel the divergence modal, when it seems to get stuck
            cancellationToken.ThrowIfCancellationRequested();

            var lengthOfLongestWordList = Math.Max(oldWordsInReadingOrder.Count, newWordsInReadingOrder.Count);
            var thresholds = new int[lengthOfLongestWordList + 1];
            for (var i = 0; i <= lengthOfLongestWordList; i++)
            {
                thresholds[i] = lengthOfLongestWordList + 1;
            }
            thresholds[0] = 0;

            for (var i = 0; i < oldWordsInReadingOrder.Count; i++)
            {
                // This enables us to cancel the divergence modal, when it seems to get stuck
                cancellationToken.ThrowIfCancellationRequested();

                var oldWord = oldWordsInReadingOrder[i].Text;
                if (wordLocationDictionary.ContainsKey(oldWord))
                {
                    var previousNode = -1;
                    var j = 0;
                    foreach (var newIndexInRelevantWords in wordLocationDictionary[oldWord])
                    {
                        // Skip when i > j for locations of the corresponding word
                        if (newIndexInRelevantWords > previousNode)
                        {
                            while (newIndexInRelevantWords > thresholds[++j])
                            {
                            }

                            // This will also eliminate where previous node found
                            if (newIndexInRelevantWords != thresholds[j])
                            {
                                previousNode = thresholds[j];
                                thresholds[j] = newIndexInRelevantWords;
                            }
                        }
                    }
                }
            }

            var maxLcsLength = 0;
            // This returns the first length whose threshold is below the sentinel, counting down
            // from the top, which is the length of the longest common subsequence.
            for (var i = thresholds.Length - 1; i >= 0; i--)
            {
                if (thresholds[i] < lengthOfLongestWordList + 1)
                {
                    maxLcsLength = i;
                    break;
                }
            }

            // Counts words outside the subsequence in the longer document. For example, 100 old
            // words, 90 new words and a subsequence of 85 give 15.
            return lengthOfLongestWordList - maxLcsLength;
        }

        public static (LcsTuple, double, double) SearchClosestTupleInLcs(
            VersionComparisonResults results, PointF point, int pageNumber, bool searchInOldVersion)
        {
            var lcs = results.LongestCommonSubsequence;
            Func<LcsTuple, int> func;
            if (searchInOldVersion)
            {
                func = t => t.OldIndexedLocation.PageNumber;
            }
            else
            {
                func = t => t.NewIndexedLocation.PageNumber;
            }

            // Finds some tuple on the requested page, and the search fans out in both directions
            // from it. -1 means the page has no matched word.
            var index = AlgorithmUtils.BinarySearchForIndex(lcs, pageNumber, func);

            if (index == -1)
            {
                return (null, 0, 0);
            }

            var downwardsSearch = new LinearSearchLcsTupleContext
            {
                Point = point,
                Lcs = lcs,
                StartIndex = index,
                EndIndex = 0,
                PageNumber = pageNumber,
                SearchDirection = SearchDirection.DOWN,
                SearchInOldVersion = searchInOldVersion,
            };

            var downwardsResults = LinearSearchBestLcsTuple(downwardsSearch);

            var upwardsSearch = new LinearSearchLcsTupleContext
            {
                Point = point,
                Lcs = lcs,
                StartIndex = index + 1,
                EndIndex = lcs.Count,
                PageNumber = pageNumber,
                SearchDirection = SearchDirection.UP,
                SearchInOldVersion = searchInOldVersion,
            };

            var upwardsResults = LinearSearchBestLcsTuple(upwardsSearch);

            // On a tie the upward result wins. If neither side reached a tuple, both distances
            // stay at double.MaxValue and BestValue is null.
            var closerResults = downwardsResults.BestDistance < upwardsResults.BestDistance ? downwardsResults : upwardsResults;
            return (closerResults.BestValue, closerResults.BestDistanceX, closerResults.BestDistanceY);
        }

        private static LinearSearchLcsTupleResults LinearSearchBestLcsTuple(LinearSearchLcsTupleContext context)
        {
            var returnValue = new LinearSearchLcsTupleResults
            {
                BestValue = null,
                BestDistance = double.MaxValue,
                BestDistanceX = double.MaxValue,
                BestDistanceY = double.MaxValue,
            };

            var index = context.StartIndex;
            // An upward start of index + 1 can fall past the end of the list. In that case the
            // search returns the empty result.
            if (index < 0 || index >= context.Lcs.Count)
            {
                return returnValue;
            }

            var location = context.SearchInOldVersion ? context.Lcs[index].OldIndexedLocation : context.Lcs[index].NewIndexedLocation;
            // The scan stops as soon as it leaves the page, which depends on the subsequence being
            // in page order.
            while (location.PageNumber == context.PageNumber)
            {
                var distance = SnipUtils.GetDistanceForIndexedLocation(location, context.Point);
                var bestDistance = distance.Item1;
                var bestDistanceX = distance.Item2;
                var bestDistanceY = distance.Item3;
                if (bestDistance < returnValue.BestDistance)
                {
                    returnValue.BestDistance = bestDistance;
                    returnValue.BestDistanceX = bestDistanceX;
                    returnValue.BestDistanceY = bestDistanceY;
                    returnValue.BestValue = context.Lcs[index];
                }

                index = (context.SearchDirection == SearchDirection.DOWN) ? --index : ++index;
                if ((context.SearchDirection == SearchDirection.DOWN && index < context.EndIndex) || (context.SearchDirection == SearchDirection.UP && index >= context.EndIndex))
                {
                    break;
                }

                location = context.SearchInOldVersion ? context.Lcs[index].OldIndexedLocation : context.Lcs[index].NewIndexedLocation;
            }

            return returnValue;
        }
    }
}
