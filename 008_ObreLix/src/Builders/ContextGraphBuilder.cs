/*
 * Builds an amount-centred context graph for one document: each amount cell in the document's
 * tables becomes a node keyed by its indexed location, grouped with other nodes of the same amount
 * and later linked to the sums it totals or belongs to. BuildGraph first loads per-page date,
 * amount and string indexes into fields and finds sums per table in parallel. It then creates the
 * nodes serially. Note detection runs before notes are stripped from sums, sums are attached to
 * nodes only after that pruning, and year and statement detection come last. The fields are
 * overwritten by every BuildGraph call and read by the private setup methods.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo;
using QualeZo.FinancialStatements;
using QualeZo.FinancialStatements.Context;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.Context.Detectors.Year;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using ObreLix.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObreLix.Builders
{
    public class ContextGraphBuilder : IContextGraphBuilder
    {
        private readonly IYearDetector yearDetector;
        private readonly INoteDetectorContext noteDetectorContext;
        private readonly ILogger logger;
        /// <summary>
        /// Per-page index arrays filled by PopulateProperties and passed on to the note and year
        /// detectors.
        /// </summary>
        private IndexForPage<DateTime>[] dateIndexByPage;
        private IndexForPage<decimal>[] amountIndexByPage;
        private IndexForPage<string>[] stringIndexByPage;
        private AlgorithmSettings algorithmSettings;
        private IContextGraph contextGraph;

        public ContextGraphBuilder(INoteDetectorContext _noteDetectorContext, IYearDetector _yearDetector, ILogger _logger)
        {
            this.noteDetectorContext = _noteDetectorContext;
            this.yearDetector = _yearDetector;
            this.logger = _logger;
        }

        public IContextGraph BuildGraph(IDocument document, string documentDisplayName, AlgorithmSettings algorithmSettings)
        {
            // A fresh graph on each call, so nothing from an earlier document is carried into the
            // result.
            contextGraph = new ContextGraph();

            PopulateProperties(document, algorithmSettings);

            // Flattens every table list in the document; a null at any step yields null and takes
            // the early return.
            var tables = document?.DocumentTables?.Tables?.Values?.SelectMany(t => t)?.ToList();
            if (tables == null || !tables.Any())
            {
                // Without tables there are no nodes or sums, yet the detectors are still set on
                // the graph, so callers get the same shape of result.
                SetupNoteDetector();
                SetupYearAndStatementDetectors(documentDisplayName);
                return contextGraph;
            }

            // Sum search runs per table in parallel because tables are handled independently; if
            // it throws for one table, the error is logged and that table gets no SumsByTable
            // entry, so the later sum steps skip it.
            Parallel.ForEach(tables, (table) =>
            {
                try
                {
                    _ = contextGraph.SumsByTable.TryAdd(table, MathematicalAccuracyService.FindSumsForTable(table));
                }
                catch (Exception ex)
                {
                    this.logger.Log(new LogEntry(LoggingEventType.Error, "BuildGraph failed while looking for sums: ", ex));
                }
            });

            // Nodes are built serially in table order, which decides which context is kept when
            // two cells share a location.
            foreach (var table in tables)
            {
                contextGraph.TablesByPage.UpsertElement(table.PageNumber, table);
                foreach (var cell in table.Cells)
                {
                    // Every table cell must be an AmountCell; any other cell type aborts the whole
                    // build with an ArgumentException.
                    _ = (cell as AmountCell ?? throw new ArgumentException($"cell is not of type {typeof(AmountCell)}"));
                    // The context carries the cell's value and location plus its row and column
                    // labels, looked up through the cell's Row and Column indexes.
                    AmountContext context = new AmountContext(cell as AmountCell, (cell as AmountCell).Value, (cell as AmountCell).IndexedLocation, table.Rows[(cell as AmountCell).Row].Label, table.Columns[(cell as AmountCell).Column].Label)
                    {
                        Table = table
                    };

                    AddContext((cell as AmountCell).IndexedLocation, context);

                    // Only the first context seen for a cell is kept.
                    if (!contextGraph.CellsToContext.TryGetValue(cell as AmountCell, out _))
                    {
                        contextGraph.CellsToContext.Add(cell as AmountCell, context);
                    }
                }
            }

            //The graph is Amount centric right now. Every Node has its own Amount.
            //Some data extraction related detections END here.
            //Next we want to loop over the detection results and AMEND the graph.
            //Graph-Singleton for each AmountNode.

            SetupNoteDetector();
            // Reads IsNote flags, so it has to follow the note detector run over the graph.
            RemoveNotesInSum();
            // Runs after pruning, so nodes are linked only to sums that survived it.
            EnrichGraphWithSums();
            SetupYearAndStatementDetectors(documentDisplayName);
            return contextGraph;
        }

        private void PopulateProperties(IDocument document, AlgorithmSettings algorithmSettings)
        {
            document.PopulateCachedDocumentData();

            this.algorithmSettings = algorithmSettings;

            dateIndexByPage = IndexUtils.SortIndexByPage(document.Indexes.DateIndex.Index, document.Indexes.NotInMainOrientation, document);
            amountIndexByPage = IndexUtils.SortIndexByPage(document.Indexes.AmountIndex.NoPartialsIndex, document.Indexes.NotInMainOrientation, document, true);
            stringIndexByPage = IndexUtils.SortIndexByPage(document.Indexes.StringIndex.Index, document.Indexes.NotInMainOrientation, document);

            MathematicalAccuracyService.Configure(algorithmSettings.MathematicalAccuracySettings);
        }

        private void EnrichGraphWithSums()
        {
            // Flattens sums across all tables; a total or part shared by several sums ends up
            // pointing at the last one visited.
            var sums = contextGraph.SumsByTable.SelectMany(kvp => kvp.Value);
            foreach (var sum in sums)
            {
                //Sets SumContext as singleton for all parts
                //Enriches the Total AmountContext for easier access
                contextGraph.GetContext(sum.Total.IndexedLocation).TotalOfSum = sum;
                foreach (var part in sum.Parts)
                {
                    contextGraph.GetContext(part.IndexedLocation).PartOfSum = sum;
                }
            }
        }

        private void RemoveNotesInSum()
        {
            foreach (KeyValuePair<Table, List<Sum>> sums in contextGraph.SumsByTable)
            {
                // Iterates over a copy because sums may be removed from sums.Value inside the
                // loop.
                foreach (Sum sum in sums.Value.Select(t => t).ToList())
                {
                    // Only sums whose total is a note are changed; note parts in other sums stay.
                    if (contextGraph.GetContext(sum.Total.IndexedLocation).IsNote)
                    {
                        // Example: a total of 100 marked as a note, with parts 40, 60 and 3 where
                        // 3 is a note, keeps parts 40 and 60.
                        List<AmountCell> partsWithoutNotes = sum.Parts
                            .Where(part => !contextGraph.GetContext(part.IndexedLocation).IsNote).ToList();

                        if (partsWithoutNotes.Any())
                        {
                            // Removing Notes from Sum parts

                            sum.Parts = partsWithoutNotes;
                            // In that example the new part total is 100, so Wrong is false and
                            // Deviation is 0; with parts 40 and 55 it would be Wrong with a
                            // Deviation of 5.
                            decimal newSumComponentTotal = partsWithoutNotes.Sum((part => part.Value));
                            sum.Wrong = newSumComponentTotal != sum.Total.Value;
                            sum.Deviation = sum.Total.Value - newSumComponentTotal;
                            sum.HasDeviation = sum.Total.Value.InRangeOf(newSumComponentTotal, algorithmSettings.MathematicalAccuracySettings.MaxDeviation);
                        }
                        else
                        {
                            // If every part is a note, the sum is dropped from its table's list.
                            _ = sums.Value.Remove(sum);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one node per location; a second context for the same location is ignored and is not
        /// grouped.
        /// </summary>
        private void AddContext(IndexedLocation location, AmountContext context)
        {
            if (contextGraph.Nodes.ContainsKey(location))
            {
                return;
            }

            contextGraph.Nodes.Add(location, context);

            if (!contextGraph.SameAmountContextGroups.ContainsKey(context.Amount))
            {
                contextGraph.SameAmountContextGroups.Add(context.Amount, new List<AmountContext>());
            }

            // All contexts with the same amount share one list object, so each sees later
            // additions: two cells of 1,200 on different pages both reference the same two-element
            // list.
            contextGraph.SameAmountContextGroups[context.Amount].Add(context);

            context.SameAmountContextGroup = contextGraph.SameAmountContextGroups[context.Amount];
        }

        private void SetupYearAndStatementDetectors(string documentDisplayName)
        {
            // Stores the detected years on the graph, then creates a statement detector over the
            // same graph.
            contextGraph.DetectedYears = yearDetector.FindAndSetYears(contextGraph, algorithmSettings.YearDetectionSettings, dateIndexByPage, amountIndexByPage, documentDisplayName);

            contextGraph.StatementDetector = new QualeZo.FinancialStatements.Context.Detectors.StatementDetector(contextGraph);
        }

        private void SetupNoteDetector()
        {
            // The detector comes from the note detector context for the configured settings, then
            // FindNotes is given the graph along with the per-page amount and string indexes.
            contextGraph.NoteDetector = noteDetectorContext.GetNoteDetector(algorithmSettings.NoteDetectionSettings, stringIndexByPage);
            contextGraph.NoteDetector.FindNotes(contextGraph, amountIndexByPage, stringIndexByPage, algorithmSettings.NoteDetectionSettings);
        }
    }
}
