/*
 * Matches each test row's input values against indexed document content, then hands the row to the
 * matching algorithm of each document group. Run spreads the rows over up to 16 parallel tasks,
 * and each task walks its rows by a fixed stride. For every group, FindResultsInDocuments tries
 * the date, amount, IBAN, text and filename indexes in turn, and stores the results in each
 * parameter's exact and rounded maps for that group. When an output column enables force match,
 * those results are first narrowed to the best-covered pages, and optionally to table rows, before
 * the group's algorithm runs. All results are written into the row objects, so Run returns the
 * same row array it was given.
 */
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;
using QualeZo.DocumentMatching.Models;
using QualeZo.DocumentMatching.Models.Filters;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Resources;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using QualeZo.Indexes.PostProcessors;

namespace QualeZo.DocumentMatching;

public static class DocumentMatchingService
{
    /// <summary>
    /// Shared static setting, read by WordIsNonLatinOrLargeEnough and by the joined-word fallback,
    /// so a change affects every run in progress. With the default of 2, one-character words that
    /// contain ASCII letters or digits are never looked up.
    /// </summary>
    public static int MinimalWordLength { get; set; } = 2;

    /// <summary>
    /// Blocks until every task has finished and then returns testRunData.TestRows, which the tasks
    /// have updated in place. It returns an empty array if the wait is cancelled or any task saw an
    /// OperationCanceledException. Other exceptions are logged per task and swallowed, so the rows
    /// handled by other tasks are still returned.
    /// </summary>
    public static DocumentMatchingRow[] Run(DocumentMatchingData testRunData, CancellationToken cancellationToken = default)
    {
        CoreGlobals.Logger?.Debug("Running test over " + testRunData.TestRows.Count().ToString() + " rows.");
        //Run each Row by itself, as the init's will interfere with eachother at higher thread counts
        //normally clamp at 16
        int numTasks = Math.Min(testRunData.TestRows.Count(), Math.Min(Environment.ProcessorCount, 16));
        Task[] runTasks = new Task[numTasks];

        //setup cancellation
        var cancelled = false; //used to check if the task running should return empty, because it's cancelled

        for (int currentCore = 0; currentCore < numTasks; currentCore++)
        {
            int taskId = currentCore;
            //setup local copy because closure will refer to the outer variable taskId otherwise

            runTasks[taskId] = Task.Run(() =>
            {
                try
                {
                    // taskId is the starting row and numTasks is the stride, so task k handles
                    // rows k, k+numTasks, k+2·numTasks and so on, and no row is handled by two
                    // tasks.
                    RunSubsetOfRows(testRunData, taskId, numTasks, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    cancelled = true;
                }
                catch (Exception e)
                {
                    CoreGlobals.Logger?.Error("RunAutomationThread", e);
                }
            }, cancellationToken);
        }

        try
        {
            // A cancelled token throws OperationCanceledException here even while tasks are still
            // running, and the method returns without waiting for them.
            Task.WaitAll(runTasks, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return Array.Empty<DocumentMatchingRow>();
        }

        if (cancelled)
        {
            return Array.Empty<DocumentMatchingRow>();
        }

        return testRunData.TestRows;
    }

    /// <summary>
    /// Example: with 4 tasks and startRow 1, rows 1, 5, 9 and onward are processed. The token is
    /// checked before each row, so a cancellation surfaces as OperationCanceledException in Run's
    /// task body.
    /// </summary>
    private static void RunSubsetOfRows(DocumentMatchingData testRunData, int startRow, int rowOffset, CancellationToken cancellationToken)
    {
        //start at the current row, take steps equal to total tasks
        for (int rowIndex = startRow; rowIndex < testRunData.TestRows.Count(); rowIndex += rowOffset)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A row is skipped only when OverwriteExisting is false and SkipOutputRows holds true
            // for that index. A missing key or a false value means the row is run.
            if (testRunData.OverwriteExisting
                || !testRunData.SkipOutputRows.ContainsKey(rowIndex)
                || !testRunData.SkipOutputRows[rowIndex])
            {
                RunSingleRow(testRunData, testRunData.TestRows[rowIndex]);
            }
        }
    }


        /// <summary>
        /// Runs the row once for each group in the order given by GetProcessingOrder. An exception
        /// in one group stops the remaining groups for this row only; it is logged and not
        /// rethrown, so the caller moves on to the next row.
        /// </summary>
        static void RunSingleRow(DocumentMatchingData testRunData, DocumentMatchingRow currentRow)
        {
            try
            {
                //do automated run
                foreach (DocumentGroup runForGroup in testRunData.GetProcessingOrder())
                {
                    RunMatchingRowForDocumentGroup(testRunData, currentRow, runForGroup);
                }
            }
            catch (Exception e)
            {
                CoreGlobals.Logger?.Error($"RunSingleRow", e);
            }
        }


    /// <summary>
    /// Searches each parameter's value in the group's documents and stores the hits per group. It
    /// then optionally filters them by the force-match option and finally runs the group's
    /// algorithm. Only output columns of this group that have a first cell and are not marked
    /// no-output are used.
    /// </summary>
    static void RunMatchingRowForDocumentGroup(DocumentMatchingData matchingData, DocumentMatchingRow currentRow, DocumentGroup runForGroup)
    {
        bool applyMatchingFilter = false;
        var forceMatchSelectedOption = string.Empty;

        //first index for the information from the current document (the one the column is loaded from)
        foreach (DocumentMatchingParameter testParam in currentRow.TestParameters)
        {
            // A parameter marked required with no hits at all makes the method return early, so
            // the algorithm does not run for this group.
            var isRequiredMatched = testParam.GetBooleanSetting(CoreResources.DocumentMatchingSettingRequired, false);
            bool partialTextMatch = testParam.Parameter.PartialTextMatchingEnabled;

            foreach (OutputColumn outputColumn in testParam.Parameter.OutputColumns.Where(o => o.FirstCell != null))
            {
                if (outputColumn.Group != runForGroup || outputColumn.FirstCell.IsNoOutput())
                {
                    continue;
                }

                decimal allowedRounding = GetRoundingForOutput(testParam, outputColumn);

                var group = outputColumn.Group;
                // Only the first force-match column met, across all parameters, decides the
                // option; later force-match columns do not change it.
                if (!applyMatchingFilter && outputColumn.ForceMatchEnabled())
                {
                    applyMatchingFilter = true;
                    forceMatchSelectedOption = outputColumn.ForceMatchSelectedOption;
                }

                // The exact search uses no rounding and no fuzzy matching. When a parameter has
                // several output columns in the same group, each column overwrites this entry, so
                // the last one wins.
                testParam.PossibleExactResultsByGroup[group] = FindResultsInDocuments(testParam.InputValue, matchingData.DocumentsByGroup[group],
                    matchingData.IndexController, testParam.Parameter.DataType, partialTextMatch: partialTextMatch);

                // A rounded search runs only when some rounding applies or fuzzy matching is on.
                // Otherwise the rounded map entry for this group is left as it was.
                if (allowedRounding > 0.0m || outputColumn.FuzzyTextMatchingEnabled)
                {
                    testParam.PossibleRoundedResultsByGroup[group] = FindResultsInDocuments(testParam.InputValue, matchingData.DocumentsByGroup[group],
                        matchingData.IndexController, testParam.Parameter.DataType, allowedRounding, outputColumn.PercentageRounding, outputColumn.FuzzyTextMatchingEnabled,
                        partialTextMatch);
                }

                // This is true whenever the rounded map has an entry for the group, including one
                // written for an earlier column.
                bool roundingSettingsOn = testParam.PossibleRoundedResultsByGroup.ContainsKey(group);

                // Example: a required parameter with 0 exact hits and either no rounded entry or 0
                // rounded hits ends the method. Force-match filtering and RunMatching are then
                // both skipped for this row and group.
                if (isRequiredMatched && testParam.PossibleExactResultsByGroup[group].Count == 0
                                      && (!roundingSettingsOn || testParam.PossibleRoundedResultsByGroup[group].Count == 0))
                {
                    return;
                }
            }
        }

        if (applyMatchingFilter)
        {
            //new filter steps
            ApplyForceMatchOptionFilteringToCurrentRow(currentRow, matchingData, runForGroup, forceMatchSelectedOption);
        }

        matchingData.AlgorithmsByGroup[runForGroup].RunMatching(currentRow, runForGroup, matchingData.SizeRelativeMatching);
    }

    /// <summary>
    /// Column rounding wins when it is positive; otherwise the parameter's rounding is used;
    /// otherwise the result is 0. Example: column 0 and parameter 0.05 gives 0.05. Negative values
    /// count as no rounding.
    /// </summary>
    private static decimal GetRoundingForOutput(DocumentMatchingParameter testParam, OutputColumn outputColumn)
    {
        decimal allowedRounding = 0.0m;
        if (outputColumn.Rounding > 0)
        {
            allowedRounding = outputColumn.Rounding;
        }
        //no rounding, leave out and check possible rounding results
        else if (testParam.Parameter.Rounding > 0)
        {
            allowedRounding = testParam.Parameter.Rounding;
        }
        return allowedRounding;
    }

    /// <summary>
    /// Builds page filters from all current results, narrows them to table rows for the
    /// row-of-table option, and then replaces every result list with its filtered version. The
    /// page-of-document option filters on document and page only.
    /// </summary>
    static void ApplyForceMatchOptionFilteringToCurrentRow(DocumentMatchingRow currentRow, DocumentMatchingData matchingData, DocumentGroup runForGroup, string forceMatchOption)
    {
        //setup filter
        List<ForceMatchOptionPageFilter> forceMatchSamePageFilter = SetupForceMatchSamePageFilters(matchingData, currentRow, runForGroup);

        var pageLevelFilteringOnly = forceMatchOption == CoreResources.DocumentMatchingSettingForceMatch_PageOfDocument;

        if (forceMatchOption == CoreResources.DocumentMatchingSettingForceMatch_RowOfTable)
        {
            forceMatchSamePageFilter = SetupForceMatchSameRowFilters(forceMatchSamePageFilter, matchingData);
        }

        //for each parameter
        foreach (DocumentMatchingParameter testParam in currentRow.TestParameters)
        {
            // TryGetValue leaves the collection null when the parameter has no results for this
            // group.
            testParam.PossibleExactResultsByGroup.TryGetValue(runForGroup, out var exactCollection);
            testParam.PossibleRoundedResultsByGroup.TryGetValue(runForGroup, out var roundedCollection);

            // The loop covers the longer of the two collections. Example: 2 exact lists and 3
            // rounded lists give 3 iterations, and ElementAtOrDefault skips the positions the
            // shorter collection lacks.
            int cellCount = exactCollection == null
                ? 0
                : exactCollection.IndexedLocationsForInputs.Count;
            cellCount = roundedCollection == null
                ? cellCount
                : Math.Max(roundedCollection.IndexedLocationsForInputs.Count, cellCount);

            for (int cell = 0; cell < cellCount; cell++)
            {
                if (exactCollection?.IndexedLocationsForInputs?.ElementAtOrDefault(cell) != null)
                {
                    testParam.PossibleExactResultsByGroup[runForGroup].IndexedLocationsForInputs[cell] = FilterIndexedLocations(exactCollection.IndexedLocationsForInputs[cell], forceMatchSamePageFilter, pageLevelFilteringOnly);
                }

                // Rounded lists are filtered only when the parameter's rounding setting is
                // positive. The default of -1 leaves them unfiltered when the setting is absent,
                // for example for fuzzy-only results.
                if (roundedCollection?.IndexedLocationsForInputs?.ElementAtOrDefault(cell) != null &&
                    testParam.GetDecimalSetting(CoreResources.DocumentMatchingSettingRounding, -1m) > 0.0m)
                {
                    testParam.PossibleRoundedResultsByGroup[runForGroup].IndexedLocationsForInputs[cell] = FilterIndexedLocations(roundedCollection.IndexedLocationsForInputs[cell], forceMatchSamePageFilter, pageLevelFilteringOnly);
                }
            }
        }
    }

    /// <summary>
    /// A location is kept only when some filter has the same document and page. Unless filtering is
    /// page-level only, it must also appear, compared with ==, in some filter's table-row
    /// locations. An empty filter list removes every location.
    /// </summary>
    private static List<IndexedLocation> FilterIndexedLocations(List<IndexedLocation> indexedLocations, List<ForceMatchOptionPageFilter> filters, bool pageLevelFilteringOnly)
    {
        var toBeFiltered = indexedLocations.Where(i => filters.Any(p => p.Document == i.Document && p.PageNumber == i.PageNumber)); //Filter for Pages only

        if (!pageLevelFilteringOnly)
        {
            toBeFiltered = toBeFiltered.Where(i => filters.Any(p => p.TableRowFilter != null &&
                                                                     p.TableRowFilter.IndexedLocations.Any(subitem => subitem == i)));//Table Filter
        }

        return toBeFiltered.ToList();
    }

    /// <summary>
    /// same page only means same page, because the output column was filled with a value from a document on that page
    /// </summary>
    /// <param name="matchingData"></param>
    /// <param name="currentRow"></param>
    /// <param name="runForGroup"></param>
    /// <returns></returns>
    private static List<ForceMatchOptionPageFilter> SetupForceMatchSamePageFilters(DocumentMatchingData matchingData,
        DocumentMatchingRow currentRow, DocumentGroup runForGroup)
    {
        //Pages that that the output column data is retrieved from
        var forceMatchOptionFilters = new List<ForceMatchOptionPageFilter>();
        // Creates one filter per document and page on which any parameter has a hit, and records
        // on each filter that parameter's hits there and the set of distinct parameters. Exact and
        // rounded results both contribute.
        foreach (Document document in matchingData.DocumentsByGroup[runForGroup])
        {
            foreach (DocumentMatchingParameter testParam in currentRow.TestParameters)
            {
                //doesn't have an output column, doesn't need to be used for building the filter
                if (testParam.Parameter.OutputColumns.FirstOrDefault(op => op.Group == runForGroup && op.FirstCell.IsNoOutput()) != null)
                {
                    continue;
                }

                // The pairs of both maps for this group are combined, so one parameter can add
                // both its exact and its rounded locations to the same page filter.
                foreach (var (_, automationCollection) in testParam.PossibleExactResultsByGroup.Union(testParam.PossibleRoundedResultsByGroup).Where(kv => kv.Key == runForGroup))
                {
                    foreach (List<IndexedLocation> indexedLocations in automationCollection.IndexedLocationsForInputs)
                    {
                        //Determine distinct PageNumbers
                        foreach (int pageNumber in indexedLocations.Where(i => i.Document == document).Select(i => i.PageNumber).Distinct())
                        {
                            ForceMatchOptionPageFilter filter = forceMatchOptionFilters.FirstOrDefault(f => f.Document == document && f.PageNumber == pageNumber);
                            if (filter == null)
                            {
                                filter = new ForceMatchOptionPageFilter(document, pageNumber);
                                forceMatchOptionFilters.Add(filter);
                            }

                            // One entry is added per input list, so the same parameter can have
                            // several entries on one filter.
                            filter.MatchParameterIndexedLocations.Add(new MatchParameterIndexedLocations(testParam.Parameter, indexedLocations.Where(k => k.Document == document && k.PageNumber == pageNumber).ToList()));

                            // Each parameter is counted at most once per page; this list feeds
                            // DistinctMatchParameterCount.
                            if (filter.DistinctMatchParameters.FirstOrDefault(p => p == testParam.Parameter) == null)
                            {
                                filter.DistinctMatchParameters.Add(testParam.Parameter);
                            }
                        }
                    }
                }
            }
        }

        // Only the pages hit by the most distinct parameters are kept. Example: page 1 with 3
        // parameters and page 2 with 2 keeps only page 1, and ties keep all tied pages. The lambda
        // reads the list as it was before assignment, and on an empty list Max is never called.
        forceMatchOptionFilters = forceMatchOptionFilters
            .Where(f => f.DistinctMatchParameterCount == forceMatchOptionFilters.Max(k => k.DistinctMatchParameterCount)).ToList();

        return forceMatchOptionFilters;
    }

    /// <summary>
    /// Compares text, size, vertical position, page and document, but not horizontal position, so
    /// two separate objects describing the same word on a line count as equal. A null argument
    /// always gives false.
    /// </summary>
    private static bool IndexLocationsPossibleEqual(IndexedLocation indexLocation1, IndexedLocation indexLocation2)
    {
        return indexLocation1 != null
               && indexLocation2 != null
               && indexLocation1.Text == indexLocation2.Text
               && indexLocation1.Width == indexLocation2.Width
               && indexLocation1.Height == indexLocation2.Height
               && indexLocation1.Bottom == indexLocation2.Bottom
               && indexLocation1.Top == indexLocation2.Top
               && indexLocation1.PageNumber == indexLocation2.PageNumber
               && indexLocation1.Document == indexLocation2.Document;
    }

    /// <summary>
    /// For each page filter, scores every table row on that page by how many distinct parameters
    /// have a hit in its cells. SetTableRowIfHighestMatchCount receives that score and the matching
    /// locations. The filters are changed in place, and the same list is returned.
    /// </summary>
    private static List<ForceMatchOptionPageFilter> SetupForceMatchSameRowFilters(List<ForceMatchOptionPageFilter> forceMatchOnSamePageFilters, DocumentMatchingData matchingData)
    {
        foreach (ForceMatchOptionPageFilter filter in forceMatchOnSamePageFilters)
        {
            Document doc = filter.Document;

            // Table detection runs only when the document has no tables yet. The second null check
            // covers a detection that still leaves DocumentTables null.
            if (doc.DocumentTables == null)
            {
                var tableTablePostProcessor = new TableDetectionPostProcessor(doc, null, false);
                tableTablePostProcessor.Process(matchingData.IndexController.GetIndexCollection(doc, true));
            }

            if (doc.DocumentTables != null)
            {
                // FirstOrDefault over key/value pairs yields a default pair with a null Value when
                // the page has no tables.
                var tablesOnPage = doc.DocumentTables.Tables.FirstOrDefault(k => k.Key == filter.PageNumber).Value;
                if (tablesOnPage != null)
                {
                    //iterate tables
                    foreach (Table table in tablesOnPage)
                    {
                        //iterate rows
                        foreach (RowOrColumn row in table.Rows)
                        {
                            List<IndexedLocation> indexedLocationsInRow = new List<IndexedLocation>();

                            //get all cells in row
                            foreach (TableCell<string> cell in row.GetCells<TableCell<string>>())
                            {
                                foreach (IndexValue<string> item in cell.GetData())
                                {
                                    indexedLocationsInRow.Add(item.IndexedLocation);
                                }
                            }

                            foreach (AmountCell cell in row.GetCells<AmountCell>())
                            {
                                IndexValue<decimal> item = cell.Data;
                                indexedLocationsInRow.Add(item.IndexedLocation);
                            }

                            var uniqueParameters = new List<MatchParameter>();

                            // Distinct drops repeated location entries collected from text and
                            // amount cells.
                            indexedLocationsInRow = indexedLocationsInRow.Distinct().ToList();

                            var fullRowIndexedLocations = new List<IndexedLocation>();
                            foreach (var indexedLocation in indexedLocationsInRow)
                            {
                                // Only the first parameter whose recorded locations contain an
                                // equal location is credited, even when several parameters share
                                // that word.
                                var parameter = filter.MatchParameterIndexedLocations.FirstOrDefault(parameterIndexLocations =>
                                       parameterIndexLocations.IndexedLocations.Any(i => IndexLocationsPossibleEqual(i, indexedLocation)))?.MatchParameter;

                                // All filter locations equal to this cell are gathered, whether or
                                // not a parameter was credited for the cell.
                                fullRowIndexedLocations.AddRange(filter.AllIndexedLocations.Where(i => IndexLocationsPossibleEqual(i, indexedLocation)).ToList());

                                if (parameter != null && !uniqueParameters.Contains(parameter))
                                {
                                    uniqueParameters.Add(parameter);
                                }
                            }

                            // Example: a row whose cells hold hits of 3 distinct parameters passes
                            // a count of 3.
                            filter.SetTableRowIfHighestMatchCount(row, uniqueParameters.Count, fullRowIndexedLocations);
                        }
                    }
                }
            }
        }

        return forceMatchOnSamePageFilters;
    }


    /// <summary>
    /// Tries the date, amount, IBAN, text and filename lookups in that order, and dataType limits
    /// which ones are tried, while General tries all. The date, amount and IBAN lookups return as
    /// soon as they find anything. Empty or whitespace input returns an empty collection. Each
    /// input list in the result corresponds to one searched key or word.
    /// </summary>
    static AutomationCollection FindResultsInDocuments(string textToSearchFor, ICollection<Document> documentsToSearch, IIndexController indexController,
        DataType dataType = DataType.General, decimal rounding = 0.0m, bool percentageRounding = false, bool fuzzyTextMatch = false, bool partialTextMatch = false)
    {
        AutomationCollection conclusions = new(null);
        if (string.IsNullOrWhiteSpace(textToSearchFor))
        {
            return conclusions;
        }

        // Each CJK character followed by a character other than a space is wrapped in spaces, so
        // it later splits as its own word. Example: two such characters followed by "1" become "
        // c1 " + " c2 " + "1", and after collapsing double spaces and trimming this gives "c1 c2
        // 1". A character that is last, or already followed by a space, is unchanged.
        MatchCollection japaneseChineseCharMatches = textToSearchFor.GetJapaneseChineseCharacterMatches();

        if (japaneseChineseCharMatches.Count > 0)
        {
            textToSearchFor = string.Join("", textToSearchFor.Select((c, index) =>
            {
                foreach (Match match in japaneseChineseCharMatches)
                {
                    if (match.Index == index && match.Index + 1 < textToSearchFor.Length && textToSearchFor[match.Index + 1] != ' ')
                    {
                        return $" {c} ";
                    }
                }

                return $"{c}";
            }));
            textToSearchFor = textToSearchFor.Replace("  ", " ").Trim();
        }

        bool isAmount = decimal.TryParse(textToSearchFor, System.Globalization.NumberStyles.Any, indexController.UserCulture, out decimal valAmount);


        // A parsed date also has to pass DateIndex.DateWithinBounds.
        bool isDate = DateTime.TryParse(textToSearchFor, indexController.UserCulture, System.Globalization.DateTimeStyles.None, out DateTime valDate) &&
                      DateIndex.DateWithinBounds(valDate);

        // Inputs shorter than 4 characters are never treated as dates, and a lone "-" returns
        // nothing.
        if (textToSearchFor.Length < 4)
        {
            isDate = false;
            if (textToSearchFor == "-")
            {
                return conclusions;
            }
        }
        else if (isDate && valDate.Year == DateTime.Now.Year)
        {
            // When the parsed year is the current year, the text must contain its two-digit form.
            // When the day equals that number, for example both 12, "12" must appear at least
            // twice, so that the day alone does not count as the year.
            int year = valDate.Year % 100;
            int requiredMatches = year == valDate.Day ? 2 : 1;
            isDate = Regex.Matches(textToSearchFor, year.ToString()).Count >= requiredMatches;
        }

        bool checkForGeneral = dataType == DataType.General;

        if ((checkForGeneral || dataType == DataType.Date) && isDate) //integers (Dates)
        {
            List<DateTime> fullIndexSearchList = new(new[] { valDate.Date });
            // Here rounding is a number of days. Example: 2 adds every indexed date within ±2
            // days.
            if (rounding > 0)
            {
                AddDatesWithinDayRangeToList(indexController, fullIndexSearchList, valDate.Date, (double)rounding);
            }

            foreach (DateTime search in fullIndexSearchList)
            {
                if (indexController.FullDateIndex.ContainsKey(search))
                {
                    // Each date key with hits becomes its own input list.
                    conclusions.Add(indexController.FullDateIndex[search]
                        .Where(location => CheckLocationInDocuments(location, documentsToSearch)).ToList());
                }
            }

            // When no date is found, the search falls through to the amount and later lookups.
            if (conclusions.TotalLocationsFound > 0)
            {
                return conclusions;
            }
        }

        if ((checkForGeneral || dataType == DataType.Amount) && isAmount) //Decimals (Amounts)
        {
            var fullIndexSearchList = new List<decimal>(new[] { valAmount });
            if (rounding > 0)
            {
                AddAmountWithinRangeToList(indexController, fullIndexSearchList, valAmount, rounding, percentageRounding);
            }

            var foundIndexedLocations = new List<IndexedLocation>();
            // Both each key and its negation are looked up, so 100 also finds -100. All amount
            // hits are merged into a single input list.
            foreach (decimal search in fullIndexSearchList)
            {
                if (indexController.FullAmountIndex.ContainsKey(search))
                {
                    foundIndexedLocations = foundIndexedLocations.Concat(indexController.FullAmountIndex[search]
                           .Where(location => CheckLocationInDocuments(location, documentsToSearch))).ToList();
                }

                if (indexController.FullAmountIndex.ContainsKey(-search))
                {
                    foundIndexedLocations = foundIndexedLocations.Concat(indexController.FullAmountIndex[-search]
                            .Where(location => CheckLocationInDocuments(location, documentsToSearch))).ToList();
                }
            }

            if (foundIndexedLocations.Count > 0)
            {
                conclusions.Add(foundIndexedLocations);
            }

            if (conclusions.TotalLocationsFound > 0)
            {
                // Filename hits are appended to the amount hits before returning.
                AddFilenameLocationsToResults(conclusions, documentsToSearch, textToSearchFor);

                return conclusions;
            }
        }

        if (checkForGeneral || dataType == DataType.IBAN)
        {
            string normalised = null;
            // Spaces are removed before validation, and the normalised IBAN is stripped of
            // punctuation to form the index key.
            if (IbanIndex.ValidateIban(textToSearchFor?.Replace(" ", ""), ref normalised))
            {
                var normalisedWithoutFormatting = IbanIndex.RemoveInterpunction(normalised);
                if (indexController.FullIbanIndex.ContainsKey(normalisedWithoutFormatting))
                {
                    conclusions.Add(indexController.FullIbanIndex[normalisedWithoutFormatting]
                        .Where(location => CheckLocationInDocuments(location, documentsToSearch)).ToList());
                }

                if (conclusions.TotalLocationsFound > 0)
                {
                    return conclusions;
                }
            }
        }

        // Text search is skipped whenever the input parses as a date or an amount, even for
        // DataType.Text and even when that date or amount lookup found nothing.
        if ((checkForGeneral || dataType == DataType.Text) && !isDate && !isAmount) //full string search
        {
            SearchStringsAndAddToResults(conclusions, textToSearchFor, documentsToSearch, indexController, fuzzyTextMatch, partialTextMatch);
        }

        if (checkForGeneral || dataType == DataType.Filename)
        {
            AddFilenameLocationsToResults(conclusions, documentsToSearch, textToSearchFor);
        }

        return conclusions;
    }

    private static void SearchStringsAndAddToResults(AutomationCollection results, string textToSearchFor, ICollection<Document> documentsToSearch, IIndexController indexController, bool fuzzyTextMatch = false, bool partialTextMatch = false)
    {
        // Splitting on single spaces can yield empty words, and the callees drop them.
        string filtered = textToSearchFor.RemoveSpecialCharactersAndLowerCase(true, true);
        string[] wordList = filtered.Split(' ');


        if (fuzzyTextMatch)
        {
            RunFuzzyTextMatchingForWordsAndAddToResults(results, indexController.FullStringIndex, wordList, documentsToSearch, partialTextMatch);
        }
        else
        {
            RunNonFuzzyTextMatchingAndAddToResults(results, filtered, wordList, indexController, documentsToSearch, partialTextMatch);
        }
    }

    /// <summary>
    /// First looks up the whole normalised string; otherwise it looks up each word separately.
    /// CountShouldBe counts every non-empty word tried, including short or unfound ones. Example:
    /// "abc def x" gives 3, while only "abc" and "def" are looked up.
    /// </summary>
    private static void RunNonFuzzyTextMatchingAndAddToResults(AutomationCollection results, string filtered, string[] wordList, IIndexController indexController, ICollection<Document> documentsToSearch, bool partialTextMatch)
    {
        int countMatchString = 0;
        if (indexController.FullStringIndex.ContainsKey(filtered))
        {
            //if top level, just use the full string match
            results.Add(indexController.FullStringIndex[filtered].Where(location => CheckLocationInDocuments(location, documentsToSearch)).ToList());
            countMatchString = 1;
        }
        else
        {
            foreach (string word in wordList.Where(w => !string.IsNullOrEmpty(w)))
            {
                countMatchString++;

                if (indexController.FullStringIndex.ContainsKey(word) && WordIsNonLatinOrLargeEnough(word))
                {
                    var indexedLocations =
                        indexController.FullStringIndex[word].Where(location =>
                                CheckLocationInDocuments(location, documentsToSearch))
                            .ToList();

                    if (indexedLocations.Count != 0)
                    {
                        results.Add(indexedLocations);
                    }
                }
            }
        }

        // CountShouldBe and ShouldMatchAll are set only when something was found; the joined-word
        // fallback below leaves them unchanged.
        if (results.TotalLocationsFound > 0)
        {
            results.CountShouldBe = countMatchString;
            results.ShouldMatchAll = !partialTextMatch;
        }
        else if (results.TotalLocationsFound == 0)
        {
            string wordListJoined = string.Join("", wordList);
            // The check groups as (non-empty and not all digits) or longer than 5. Example: "12
            // 34" joins to "1234", all digits and 4 long, and is skipped. "123 456" joins to
            // "123456", 6 long, and is tried.
            if (!string.IsNullOrEmpty(wordListJoined) && !wordListJoined.All(char.IsNumber) || wordListJoined.Length > 5)
            {
                if (wordListJoined.Length >= MinimalWordLength && indexController.FullStringIndex.ContainsKey(wordListJoined))
                {
                    results.Add(indexController.FullStringIndex[wordListJoined].Where(location => CheckLocationInDocuments(location, documentsToSearch)).ToList());
                }
            }
        }
    }

    /// <summary>
    /// Each eligible word is compared against every key of the string index, so the cost grows with
    /// words times index size. CountShouldBe is always set to the number of non-empty words, even
    /// when nothing matched.
    /// </summary>
    private static void RunFuzzyTextMatchingForWordsAndAddToResults(AutomationCollection results, IDictionary<string, List<IndexedLocation>> fullStringIndex, string[] searchWords, ICollection<Document> documentsToSearch, bool partialTextMatch)
    {
        var realSearchWords = searchWords.Where(w => !string.IsNullOrEmpty(w)).ToList();

        foreach (string word in realSearchWords)
        {
            var foundForWord = new List<IndexedLocation>();

            if (WordIsNonLatinOrLargeEnough(word))
            {
                foreach ((string normalizedWord, List<IndexedLocation> indicesForWord) in fullStringIndex)
                {
                    if (FuzzyTextMatches(normalizedWord, word))
                    {
                        List<IndexedLocation> locationsForIndex = indicesForWord.Where(indexedLocation => CheckLocationInDocuments(indexedLocation, documentsToSearch)).ToList();
                        if (locationsForIndex.Count != 0)
                        {
                            foundForWord.AddRange(locationsForIndex);
                        }
                    }
                }

                if (foundForWord.Count > 0)
                {
                    AddFuzzyIndexedLocationsToResults(results, foundForWord, word);
                }
            }
        }

        results.CountShouldBe = realSearchWords.Count;
        results.ShouldMatchAll = !partialTextMatch;
    }

    private static void AddFuzzyIndexedLocationsToResults(AutomationCollection results, List<IndexedLocation> indicesForWord, string word)
    {
        // Hits join the first existing input list that holds a location whose text equals or
        // fuzzy-matches the word. Locations already in that list, compared with ==, are not added
        // again; otherwise a new list is created.
        List<IndexedLocation> existingMatchingIndexedLocations = results.IndexedLocationsForInputs.FirstOrDefault(k => k.Any(i => i.Text == word || (FuzzyTextMatches(i.Text, word))));

        if (existingMatchingIndexedLocations != null)
        {
            List<IndexedLocation> toAdd = indicesForWord.Where(fuzzyItem => !existingMatchingIndexedLocations.Any(existingItem => existingItem == fuzzyItem)).ToList();

            existingMatchingIndexedLocations.AddRange(toAdd);
        }
        else
        {
            results.Add(indicesForWord);
        }
    }

    private static bool FuzzyTextMatches(string stringIndex, string query)
    {
        // Empty and all-digit index strings never match.
        if (string.IsNullOrEmpty(stringIndex) || stringIndex.All(l => char.IsDigit(l)))
        {
            return false;
        }

        // Example: a 5-character query accepts index strings whose length differs from it by at
        // most 4.
        if (Math.Abs(stringIndex.Length - query.Length) > (.8 * query.Length))
        {
            return false;
        }

        double jaroDistance = JaroWinklerDistance.Distance(stringIndex, query);
        // A match needs the value from JaroWinklerDistance.Distance to be at most 0.2.
        return jaroDistance <= .2;
    }

    private static bool WordIsNonLatinOrLargeEnough(string word)
    {
        // A word without ASCII letters or digits, such as a single CJK character, always passes.
        // Any other word needs at least MinimalWordLength characters, so "a" fails with the
        // default of 2.
        return !word.Any(c => char.IsDigit(c) || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) || word.Length >= MinimalWordLength;
    }

    private static bool CheckLocationInDocuments(IndexedLocation indexedLocation, ICollection<Document> documents)
    {
        // A null document collection puts no limit on which documents the locations may come from.
        return documents == null || documents.Contains(indexedLocation.Document);
    }

    private static void AddAmountWithinRangeToList(IIndexController indexController, List<decimal> destination, decimal value, decimal range, bool percentageRounding = false)
    {
        // The sign of range is dropped, and every key of the amount index is tested against it.
        range = Math.Abs(range);

        foreach (decimal key in indexController.FullAmountIndex.Keys)
        {
            if (IsAmountWithinRange(key, value, range, percentageRounding))
            {
                destination.Add(key);
            }
        }
    }

    private static void AddDatesWithinDayRangeToList(IIndexController indexController, List<DateTime> destination, DateTime value, double range)
    {
        range = Math.Abs(range);

        // Every key of the date index is tested, with range taken as a number of days.
        foreach (DateTime key in indexController.FullDateIndex.Keys)
        {
            if (IsDateWithinRange(key, value, range))
            {
                destination.Add(key);
            }
        }
    }

    private static void AddFilenameLocationsToResults(AutomationCollection results, ICollection<Document> documentsToSearch, string textToSearchFor)
    {
        foreach (Document document in documentsToSearch)
        {
            var indexedLocations = new List<IndexedLocation>();

            string filename = document.FileName;
            // Contains is an ordinal, case-sensitive match of the processed search text against
            // the file name.
            if (filename.Contains(textToSearchFor))
            {
                indexedLocations.Add(FilenameIndexedLocationHelper.CreateFilenameIndexedLocationForDocument(document));
            }

            if (indexedLocations.Count > 0)
            {
                // Filename hits always go into the first input list, and are appended to it when
                // it already exists.
                if (results.Count == 0)
                {
                    results.Add(indexedLocations);
                }
                else
                {
                    results.IndexedLocationsForInputs[0] = results.IndexedLocationsForInputs[0].Concat(indexedLocations).ToList();
                }
            }
        }
    }

    private static bool IsAmountWithinRange(decimal amountIndex, decimal valueToCompare, decimal allowedRange, bool usePercentage)
    {
        // The exact value and its negation are excluded because the caller already searches them.
        // Example: 200 with 5 percent gives a delta of 10, accepting [190, 210] and [-210, -190]
        // apart from ±200.
        if (usePercentage)
        {
            decimal delta = Math.Abs(valueToCompare) * (allowedRange / 100);
            return amountIndex != valueToCompare
            && amountIndex != -valueToCompare
            && ((amountIndex >= valueToCompare - delta && amountIndex <= valueToCompare + delta)
            || (amountIndex >= -valueToCompare - delta && amountIndex <= -valueToCompare + delta));
        }

        // Example: value 10 with range 0.5 accepts [9.5, 10.5] and [-10.5, -9.5], excluding ±10.
        return amountIndex != valueToCompare
               && amountIndex != -valueToCompare
               && ((amountIndex >= valueToCompare - allowedRange && amountIndex <= valueToCompare + allowedRange)
               || (amountIndex >= -valueToCompare - allowedRange && amountIndex <= -valueToCompare + allowedRange));

    }

    private static bool IsDateWithinRange(DateTime dateIndex, DateTime valueToCompare, double allowedRange)
    {
        // The bounds are inclusive and fractional day ranges are allowed; the exact date is
        // excluded because the caller already holds it.
        return dateIndex != valueToCompare && dateIndex >= valueToCompare.AddDays(-allowedRange) && dateIndex <= valueToCompare.AddDays(allowedRange);
    }
}
