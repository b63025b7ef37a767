/*
 * Ranks the candidate documents for one matching row with a BM25-style score, then writes the
 * chosen snips for the winning document into each parameter's ResultsByGroup for the given group.
 * RunMatching drives the flow: GenerateTestRoundedPermutations yields every exact/rounded choice
 * for the roundable parameters, ScoreDocumentsForRow scores each document under each choice, the
 * list is sorted, and SetBestMatchSnipsForDocument picks concrete locations for the top entry.
 * Scoring sets FoundAll on the shared AutomationCollection objects and snip selection reads that
 * flag, so scoring must run first. When several parameters have candidates, each is resolved to
 * the location nearest a base match, measured vertically across pages.
 */
using QualeZo.Models;
using QualeZo.Resources;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.DocumentMatching.BM25
{
    public class BM25Algorithm : IAutomationAlgorithm
    {
        /// <summary>
        /// Word count per document, used for length normalization; a document missing from this map
        /// is scored as if it had 0 words.
        /// </summary>
        private readonly Dictionary<Document, int> numberOfWordsForDocument;
        /// <summary>
        /// Divisor in the length ratio numWords / avgWordsPerDocument; a value of 0 would make that
        /// ratio infinite or NaN.
        /// </summary>
        private readonly double avgWordsPerDocument;
        private readonly List<Document> documents;

        /// <summary>
        /// Distinct file names of the documents being ranked; CountDocumentsWithQuery counts only
        /// locations whose file is in this set.
        /// </summary>
        private readonly HashSet<String> fileNames = new HashSet<String>();

        /// <summary>
        /// With b = 1 the length normalization is full: the term-frequency denominator becomes tf +
        /// k1 * (numWords / avg), with no constant part.
        /// </summary>
        private static readonly double b = 1.0;
        private static readonly double k1 = 1.5;

        /// <summary>
        /// A filename-only hit adds 1 - 0.99 = 0.01 to the snip score instead of 1.0, so content
        /// hits dominate the ranking.
        /// </summary>
        private static readonly double FILENAME_SNIP_SCORE_PENALTY = 0.99; // Filename matches lose this much value

        public BM25Algorithm(List<Document> documents, Dictionary<Document, int> numberOfWordsForDocument, double avgWordsPerDocument)
        {
            this.documents = documents;
            this.numberOfWordsForDocument = numberOfWordsForDocument;
            this.avgWordsPerDocument = avgWordsPerDocument;
            foreach (var doc in documents)
            {
                fileNames.Add(doc.FileName);
            }
        }

        public void RunMatching(DocumentMatchingRow row, DocumentGroup group, bool sizeRelativeMatching)
        {
            // Holds one entry per document per permutation, so 3 documents and 2 roundable
            // parameters (4 permutations) give 12 entries.
            List<BM25DocumentScore> scores = ScoreDocumentsForRow(row, group);

            // Ranks by matched-snip weight first, then prefers permutations with fewer rounded
            // parameters, and only then uses the BM25 score as a tie-breaker.
            scores = scores.OrderByDescending(x => x.SnipScore).ThenBy(x => x.NumRoundings).ThenByDescending(x => x.BM25Score).ToList();

            if (CoreGlobals.DebugMode)
            {
                var outputBuilder = new System.Text.StringBuilder();
                var numToShow = 5;
                outputBuilder.Append(String.Format("Top {0} scores for row {1}", numToShow, row.Offset));
                foreach (var score in scores)
                {
                    // The loop breaks after five entries; the bracketed "matches" value is the
                    // normalized snip score.
                    outputBuilder.Append(String.Format("\tDocument Index {0}: {1} [{2} matches]", documents.IndexOf(score.Doc), score.BM25Score, score.SnipScore));
                    numToShow--;
                    if (numToShow == 0)
                    {
                        break;
                    }
                }
                CoreGlobals.Logger?.Debug(outputBuilder.ToString());
            }

            // If the top entry has no positive BM25 score, no ResultsByGroup entry is changed for
            // this row.
            if (scores.Count > 0 && scores[0].BM25Score > 0.0)
            {
                Document bestMatchDocument = scores[0].Doc;
                SetBestMatchSnipsForDocument(bestMatchDocument, row, group, scores[0].TestPermutationMapping, sizeRelativeMatching);
            }
        }

        /// <summary>
        /// Example: 10 documents with the term in 2 gives ln(1 + 8.5 / 2.5) = ln(4.4) ≈ 1.48; the
        /// value stays positive while NQ ≤ ND.
        /// </summary>
        private double IDF(List<IndexedLocation> query)
        {
            var ND = documents.Count;
            var NQ = CountDocumentsWithQuery(query);
            return Math.Log(1 + (ND - NQ + 0.5) / (NQ + 0.5));
        }

        /// <summary>
        /// Counts distinct file names rather than locations, so several hits in one file count
        /// once.
        /// </summary>
        private int CountDocumentsWithQuery(List<IndexedLocation> query)
        {
            var count = 0;
            var fileSet = new HashSet<String>();
            foreach (var doc in query.Select(result => result.Document).Where(doc => !fileSet.Contains(doc.FileName) && fileNames.Contains(doc.FileName)))
            {
                fileSet.Add(doc.FileName);
                count++;
            }
            return count;
        }

        private int CalculateTermFrequency(List<IndexedLocation> query, Document document)
        {
            return query.Count(loc => ReferenceEquals(loc.Document, document));
        }

        /// <summary>
        /// True when the document has at least one hit that is not a filename hit; filename-only or
        /// absent documents give false.
        /// </summary>
        private bool IsFullScoringMatch(List<IndexedLocation> query, Document document)
        {
            var locations = query.Where(loc => ReferenceEquals(loc.Document, document)).ToList();
            if (locations.Count < 1)
            {
                return false;
            }
            return !locations.All(loc => loc.IndexType == IndexType.FileName);
        }

        /// <summary>
        /// Branches only on parameters with rounding or fuzzy matching enabled for the group; other
        /// parameters are fixed to false. With two such parameters A and B the result is four maps
        /// in the order {A:false,B:false}, {A:false,B:true}, {A:true,B:false}, {A:true,B:true}.
        /// </summary>
        public static List<Dictionary<DocumentMatchingParameter, Boolean>> GenerateTestRoundedPermutations(DocumentMatchingRow row, int currentIndex = 0, Dictionary<DocumentMatchingParameter, Boolean> currentDict = null, DocumentGroup documentGroup = null)
        {
            List<Dictionary<DocumentMatchingParameter, Boolean>> dicts = new List<Dictionary<DocumentMatchingParameter, Boolean>>();

            if (currentDict == null)
            {
                currentDict = new Dictionary<DocumentMatchingParameter, Boolean>();
            }

            while (currentIndex < row.TestParameters.Count)
            {
                var param = row.TestParameters[currentIndex];

                if (param.Parameter.RoundingEnabledForDocumentGroup(documentGroup) || param.Parameter.FuzzyTextMatchingEnabledForDocumentGroup(documentGroup))
                {
                    // The false branch gets its own copy before currentDict is set to true, so the
                    // two branches don't share entries.
                    var falseDict = new Dictionary<DocumentMatchingParameter, Boolean>(currentDict) { [param] = false };
                    currentDict[param] = true;

                    dicts.AddRange(GenerateTestRoundedPermutations(row, currentIndex + 1, falseDict, documentGroup));
                    dicts.AddRange(GenerateTestRoundedPermutations(row, currentIndex + 1, currentDict, documentGroup));
                    return dicts;
                }
                else
                {
                    // This parameter can not be rounded, don't bother running the other permutation
                    currentDict[param] = false;
                    currentIndex += 1;
                }
            }

            // Reached only when no later parameter is roundable, so the map now has an entry for
            // every test parameter.
            dicts.Add(currentDict);
            return dicts;
        }

        private List<BM25DocumentScore> ScoreDocumentsForRow(DocumentMatchingRow row, DocumentGroup group)
        {
            var documentScoreList = new List<BM25DocumentScore>();
            foreach (var testPermutationMapping in GenerateTestRoundedPermutations(row, documentGroup: group))
            {
                foreach (var doc in documents)
                {
                    var score = 0.0;
                    var snipScore = 0.0;
                    var rejected = false;
                    foreach (var param in row.TestParameters)
                    {
                        // Required and partial-match settings default to false when the parameter
                        // doesn't set them.
                        var paramRequired = param.GetBooleanSetting(CoreResources.DocumentMatchingSettingRequired, false);
                        var partialMatch = param.GetBooleanSetting(CoreResources.DocumentMatchingSettingPartialTextMatch, false);
                        // true in the permutation selects the rounded candidate locations;
                        // parameters without candidates for this group add nothing.
                        var resultsByGroup = testPermutationMapping[param] ? param.PossibleRoundedResultsByGroup : param.PossibleExactResultsByGroup;
                        if (resultsByGroup.ContainsKey(group))
                        {
                            var collection = resultsByGroup[group];
                            var thisParamScore = 0.0;
                            var thisParamSnipScore = 0.0;
                            var numMatches = 0;
                            // Each queryPart is the list of indexed locations for one input value;
                            // only inputs that occur in this document add to the score.
                            foreach (var queryPart in collection.IndexedLocationsForInputs)
                            {
                                // calculate frequency of term i in document (described in BM25, F1, + F2.1)
                                var termFrequency = CalculateTermFrequency(queryPart, doc);
                                if (termFrequency > 0)
                                {
                                    var documentWordCount = 0;
                                    if (numberOfWordsForDocument.ContainsKey(doc))
                                    {
                                        documentWordCount = numberOfWordsForDocument[doc];
                                    }

                                    thisParamScore += CalculateScoreForDocumentIndexedLocations(queryPart, termFrequency, documentWordCount);
                                    // Adds 1.0 for an input with a content hit and 0.01 for an
                                    // input found only in the file name.
                                    thisParamSnipScore += IsFullScoringMatch(queryPart, doc) ? 1.0 : 1.0 - FILENAME_SNIP_SCORE_PENALTY;
                                    numMatches += 1;
                                }
                            }

                            // A required parameter rejects the document if nothing matched;
                            // otherwise it must reach CountShouldBe snip weight, or with partial
                            // matching just any weight above 0. Example: CountShouldBe 2 with one
                            // content hit (1.0) rejects unless partial matching is on.
                            if (paramRequired)
                            {
                                if (thisParamScore == 0.0)
                                {
                                    rejected = true;
                                    break;
                                }
                                var partialScore = partialMatch && thisParamSnipScore > 0;
                                if (!(!partialMatch && thisParamSnipScore >= collection.CountShouldBe) && !partialScore)
                                {
                                    rejected = true;
                                    break;
                                }
                            }

                            if (thisParamSnipScore > 0)
                            {
                                // FoundAll is set on the shared collection, so it stays set for
                                // later documents and permutations and is read again when snips
                                // are chosen.
                                if (collection.ShouldMatchAll && numMatches == collection.CountShouldBe)
                                {
                                    collection.FoundAll = true;
                                }

                                // A match-all collection adds nothing until FoundAll is set; other
                                // collections add whatever matched.
                                if (collection.FoundAll || !collection.ShouldMatchAll)
                                {
                                    score += NormalizeScoreForQuery(thisParamScore, collection);
                                    snipScore += NormalizeScoreForQuery(thisParamSnipScore, collection);
                                }
                            }
                        }
                    }
                    // Rejected documents stay in the list with zero scores instead of being
                    // removed.
                    if (rejected)
                    {
                        score = 0.0;
                        snipScore = 0.0;
                    }
                    documentScoreList.Add(new BM25DocumentScore(doc, score, snipScore, testPermutationMapping));
                }
            }

            return documentScoreList;
        }

        /// <summary>
        /// Example: snip weight 2 with CountShouldBe 2 and 3 inputs gives 2 / 3 ≈ 0.67, so each
        /// parameter adds at most about 1 when every input hits fully.
        /// </summary>
        private static double NormalizeScoreForQuery(double score, AutomationCollection query)
        {
            return score / Math.Max(query.CountShouldBe, query.IndexedLocationsForInputs.Count);
        }

        /// <summary>
        /// With k1 = 1.5 and b = 1: tf 1 in an average-length document gives IDF * 2.5 / 2.5 = IDF,
        /// and tf 2 gives IDF * 5 / 3.5 ≈ 1.43 * IDF.
        /// </summary>
        private double CalculateScoreForDocumentIndexedLocations(List<IndexedLocation> queryPart, int termFrequency, int numWords)
        {
            return IDF(queryPart) * (termFrequency * (k1 + 1) / (termFrequency + k1 * (1 - b + b * (numWords / avgWordsPerDocument))));
        }

        private void RemoveFilenamesFromPotentialMatchesIfNotNeeded(Dictionary<DocumentMatchingParameter, List<PotentialMatch>> potentialMatches)
        {
            // Keys are copied first because the loop replaces dictionary values while iterating.
            foreach (var param in potentialMatches.Keys.ToList())
            {
                // Filename hits are dropped only when a parameter has more than one candidate, so
                // a sole filename hit is kept; a list of only filename hits becomes empty.
                if (potentialMatches[param].Count > 1)
                {
                    potentialMatches[param] = potentialMatches[param].Where(pm => pm.GetIndexType() != IndexType.FileName).ToList();
                }
            }
        }

        // Reach out to our string matcher to select the exact location for these snips
        private void SetBestMatchSnipsForDocument(Document doc, DocumentMatchingRow row, DocumentGroup group, IDictionary<DocumentMatchingParameter, bool> usedMapping, bool sizeRelativeMatching)
        {
            // Built only for parameters that have candidates for this group under the permutation
            // that won the ranking.
            var potentialMatches = new Dictionary<DocumentMatchingParameter, List<PotentialMatch>>();
            foreach (var param in row.TestParameters)
            {

                if ((usedMapping[param] ? param.PossibleRoundedResultsByGroup : param.PossibleExactResultsByGroup).ContainsKey(group))
                {
                    var result = usedMapping[param] ? param.PossibleRoundedResultsByGroup[group] : param.PossibleExactResultsByGroup[group];
                    // Skips a match-all collection that has fewer than CountShouldBe entries.
                    if (!result.ShouldMatchAll || result.Count >= result.CountShouldBe)
                    {
                        var matches = new List<PotentialMatch>();
                        if (result.ShouldMatchAll && result.FoundAll && result.Count > 1)
                        {
                            // We've confirmed this includes at least one instance of all of the required matches
                            var validMatches = DocumentMatchingStringMatcher.Run(doc, result, sizeRelativeMatching);
                            // The matcher's result is accepted only if its first entry covers
                            // exactly CountShouldBe locations; otherwise the parameter gets an
                            // empty list.
                            if (validMatches.Count > 0 && validMatches[0].LocationCount == result.CountShouldBe)
                            {
                                matches = validMatches;
                            }
                        }
                        else if (result.Count > 1)
                        {
                            matches = DocumentMatchingStringMatcher.Run(doc, result, sizeRelativeMatching);
                        }
                        else if (result.Count == 1)
                        {
                            // Convert directly to a PotentialMatch for ONLY this document
                            foreach (var loc in result.IndexedLocationsForInputs[0])
                            {
                                if (ReferenceEquals(loc.Document, doc))
                                {
                                    matches.Add(new PotentialMatch(loc));
                                }
                            }
                        }

                        // A required parameter without candidates ends the method before any
                        // ResultsByGroup entry is written.
                        if (param.GetBooleanSetting(CoreResources.DocumentMatchingSettingRequired, false) && matches.Count == 0)
                        {
                            return;
                        }
                        potentialMatches.Add(param, matches);
                    }
                }
            }

            RemoveFilenamesFromPotentialMatchesIfNotNeeded(potentialMatches);

            var numPotentialMatches = potentialMatches.Keys.Count;

            if (numPotentialMatches == 1)
            {
                var onlyParam = potentialMatches.Keys.First();
                // With a single parameter, its first candidate or null is written here; the code
                // below still runs and writes the same first candidate again when one exists.
                onlyParam.ResultsByGroup[group] = potentialMatches[onlyParam].Count > 0 ? potentialMatches[onlyParam][0].ConvertToSnip() : null;
            }

            double bestDistance = Double.MaxValue;
            List<PotentialMatch> bestList = null;
            
            // Group potential matches by distance on same page (x) + page distance (y)
            var paramList = potentialMatches.Keys.ToList();
            // Finds idx, the first parameter (in key order) that has at least one candidate.
            var hasAtLeastOneResult = false;
            var idx = 0;
            for (; idx < numPotentialMatches; idx++)
            {
                DocumentMatchingParameter param = paramList[idx];
                if (potentialMatches[param].Count > 0)
                {
                    hasAtLeastOneResult = true;
                    break;
                }
            }

            if (hasAtLeastOneResult)
            {
                // idx is the first index with at least one potential match
                var firstParameter = paramList[idx];

                // Brute force search through each of the potential matches, grouping them by closeness
                if (idx >= numPotentialMatches - 1)
                {
                    // Last param, just assign it
                    // Earlier params will end up with no snips
                    for (var i = 0; i < idx; i++)
                    {
                        // When only the last parameter has candidates, every parameter before it
                        // is cleared and it takes its first candidate.
                        paramList[i].ResultsByGroup[group] = null;
                    }
                    firstParameter.ResultsByGroup[group] = potentialMatches[firstParameter][0].ConvertToSnip();
                }
                else
                {
                    // If any output column of this group forces matching, later parameters may
                    // only use candidates on the base match's page.
                    var groupAsUnit = firstParameter.Parameter.OutputColumns.Where(c => c.Group.Equals(group)).Any(output => output.ForceMatchEnabled());

                    // Generate all lists that line up all columns
                    for (var i = 0; i < potentialMatches[firstParameter].Count; i++)
                    {
                        PotentialMatch baseMatch = potentialMatches[firstParameter].ElementAt(i);
                        // Position i of the list corresponds to paramList[i]; the base match sits
                        // at idx, and the recursion appends one entry per later parameter.
                        List<PotentialMatch> currentResult = PotentialMatch.GenerateListWithLeadingNulls(idx);
                        currentResult.Add(baseMatch);
                        // Each candidate of the first parameter is tried as the base, and the list
                        // with the smallest total distance wins.
                        var distance = GroupPotentialMatchesByDistance(potentialMatches, paramList, currentResult, 
                            doc.GetWidthHeightByPage(), baseMatch, idx + 1, groupAsUnit);
                        if (distance < bestDistance)
                        {
                            bestList = currentResult;
                            bestDistance = distance;
                        }
                    }

                    // If every total distance is double.MaxValue or more, bestList stays null and
                    // no parameter is written.
                    for (var i = 0; i < bestList?.Count; i++)
                    {
                        paramList[i].ResultsByGroup[group] = bestList[i] != null ? bestList[i].ConvertToSnip() : null;
                    }
                }
            } else
            {
                // No potential matches, zero out parameters
                foreach (var param in paramList)
                {
                    param.ResultsByGroup[group] = null;
                }
            }
        }

        /// <summary>
        /// Picks, for the current column, the candidate closest to baseMatch (not to the previous
        /// pick), appends it or null to result, and recurses through the remaining columns,
        /// returning the summed distance.
        /// </summary>
        private double GroupPotentialMatchesByDistance(Dictionary<DocumentMatchingParameter, List<PotentialMatch>> potentialMatchesByParam, List<DocumentMatchingParameter> parametersInOrder, List<PotentialMatch> result, Dictionary<int, (double Width, double Height)> widthHeightByPage, PotentialMatch baseMatch, int currentColumn, bool forceSamePage = false)
        {
            double bestDistance = double.MaxValue;
            PotentialMatch bestCandidate = null;
            var matchFound = false;

            var currentParameter = parametersInOrder[currentColumn];

            foreach (var potentialParamMatch in potentialMatchesByParam[currentParameter])
            {
                // In forced mode, candidates on other pages are skipped.
                if (forceSamePage)
                {
                    if (baseMatch.PageNumber != potentialParamMatch.PageNumber)
                    {
                        continue;
                    }
                    
                    if (!matchFound)
                    {
                        matchFound = true; // Sort of a hack to propagate this for the best distance measure, this match doesn't match ANYTHING, but at least it is the same page
                    }
                }

                // Orders the pair by page so the cross-page distance always runs forward from the
                // earlier page.
                PotentialMatch first = potentialParamMatch.PageNumber < baseMatch.PageNumber ? potentialParamMatch : baseMatch;
                PotentialMatch second = potentialParamMatch.PageNumber < baseMatch.PageNumber ? baseMatch : potentialParamMatch;

                // Find the distance between the middle of the line
                double firstY = first.CenterY;
                double secondY = second.CenterY;

                double totalDistance = 0.0;
                if (first.PageNumber == second.PageNumber)
                {
                    // Same page: absolute vertical gap between centers.
                    totalDistance = Math.Max(secondY, firstY) - Math.Min(secondY, firstY);
                }
                else
                {
                    // Distance from bottom of top match table to the center of the top match line
                    totalDistance = widthHeightByPage[first.PageNumber].Height - firstY;

                    // Add the heights of the pages in between the two
                    for (var pageNum = first.PageNumber + 1; pageNum < second.PageNumber; pageNum++)
                    {
                        // Example: page 2 center 700 and page 4 center 100 with 800-high pages
                        // give (800 - 700) + 800 + 100 = 1000. Every page from first.PageNumber to
                        // second.PageNumber - 1 must be in widthHeightByPage.
                        totalDistance += widthHeightByPage[pageNum].Height;
                    }

                    // Add the distance from the top of the page to the center of the bottom match
                    totalDistance += secondY;
                }

                if (totalDistance < bestDistance)
                {
                    bestCandidate = potentialParamMatch;
                    bestDistance = totalDistance;
                }
            }

            if (bestCandidate != null)
            {
                result.Add(bestCandidate);
            }
            else
            {
                // With no candidate, the column costs 0 unless same-page matching was forced,
                // where it costs double.MaxValue so this base match loses.
                result.Add(null);
                if (forceSamePage && !matchFound)
                {
                    // If we're at 0.0 for force match distance and we have no matching page, return non-zero
                    bestDistance = double.MaxValue;
                } else
                {
                    bestDistance = 0.0;
                }
            }

            // Stops after the last parameter; the sum can reach infinity if several columns cost
            // double.MaxValue.
            if (currentColumn < potentialMatchesByParam.Count - 1)
            {
                return bestDistance + GroupPotentialMatchesByDistance(potentialMatchesByParam, parametersInOrder, result, widthHeightByPage, baseMatch, currentColumn + 1, forceSamePage);
            }
            return bestDistance;
        }
    }
}
