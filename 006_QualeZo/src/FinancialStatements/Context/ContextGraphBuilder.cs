/*
 * Builds a ContextGraph for one document: it splits the document's date, amount and string indexes
 * into per-page arrays, takes tables from the document or finds them from those indexes, and finds
 * the sums of each table in parallel. Every table cell then becomes an AmountContext node, keyed
 * by location and by cell and grouped with other nodes of equal amount. Notes are detected next,
 * sums whose total is a note are dropped and note parts are stripped from the rest, and the
 * surviving sums are linked onto their nodes before year and statement detection runs.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using QualeZo.FinancialStatements.Context.Detectors.Year;
using QualeZo.Utils;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.Services;
using QualeZo.Indexes;
using QualeZo.FinancialStatements.Context.Detectors;
using System.Linq;

namespace QualeZo.FinancialStatements.Context
{
    public class ContextGraphBuilder : IContextGraphBuilder
    {
        private readonly IYearDetector yearDetector;
        private readonly INoteDetectorContext noteDetectorContext;
        private readonly ITableAnalysisService tableAnalysisService;
        protected readonly ILog logger;
        /// <summary>
        /// Per-build state: each BuildGraph call overwrites these fields, so an instance only holds
        /// the data of its latest build.
        /// </summary>
        IndexForPage<DateTime>[] dateIndexByPage;
        IndexForPage<decimal>[] amountIndexByPage;
        IndexForPage<string>[] stringIndexByPage;
        AlgorithmSettings algorithmSettings;
        IContextGraph contextGraph;

        public ContextGraphBuilder(INoteDetectorContext noteDetectorContext, IYearDetector yearDetector, ITableAnalysisService tableAnalysisService)
        {
            this.noteDetectorContext = noteDetectorContext;
            this.yearDetector = yearDetector;
            this.tableAnalysisService = tableAnalysisService;
            logger = CoreGlobals.Logger;
        }

        public IContextGraph BuildGraph(IDocument document, string documentDisplayName, AlgorithmSettings algorithmSettings)
        {
            contextGraph = new ContextGraph();

            PopulateProperties(document, algorithmSettings);

            var tableFoundUsingAzure = false;
            var tables = new List<Table>();

            if (document.AzureOcrEnabled || document.UseExistingTables)
            {
                tables = document?.DocumentTables?.Tables?.Values?.SelectMany(t => t).ToList();
                tableFoundUsingAzure = true;
            }

            // Falls back to finding tables from the amount and string indexes when neither Azure
            // OCR nor existing tables are used, or the document supplies no tables. In that case
            // the tables are always treated as not found by Azure.
            if (tables == null || !tables.Any())
            {
                tables = tableAnalysisService.FindTables(amountIndexByPage, stringIndexByPage);
                tableFoundUsingAzure = false;
            }

            // With no tables at all, the graph is returned with no nodes or sums, but note, year
            // and statement detection still run on it.
            if (tables == null || !tables.Any())
            {
                SetupNoteDetector();
                SetupYearAndStatementDetectors(documentDisplayName);

                return contextGraph;
            } 

            // Tables are processed in parallel, and only SumsByTable, a ConcurrentDictionary, is
            // written here; the plain dictionaries are filled sequentially below. If enrichment or
            // sum finding throws for a table, the error is logged and that table gets no
            // SumsByTable entry.
            Parallel.ForEach(tables, table =>
            {
                try
                {
                    // The string index array is read directly at the table's page number.
                    tableAnalysisService.EnrichTableWithHeadersAndLabels(table, stringIndexByPage[table.PageNumber], tableFoundUsingAzure);
                    contextGraph.SumsByTable.TryAdd(table, MathematicalAccuracyService.FindSumsForTable(table));
                }
                catch (Exception e)
                {
                    logger?.Error($"{nameof(BuildGraph)} -> {nameof(Task)}", e);
                }
            });

            foreach (var table in tables)
            {
                contextGraph.TablesByPage.UpsertElement(table.PageNumber, table);
                
                foreach (var tableCell in table.Cells)
                {
                    // Every cell must be an AmountCell; any other cell type aborts the whole
                    // build.
                    var cell = (tableCell as AmountCell) ??
                               throw new ArgumentException($"cell is not of type {typeof(AmountCell)}");

                    // The label comes from the cell's row and the header from its column, so a
                    // cell at row 2, column 1 gets Rows[2].Label and Columns[1].Label.
                    var amountContext = new AmountContext(cell, cell.Value, cell.IndexedLocation, 
                        table.Rows[cell.Row].Label, table.Columns[cell.Column].Label)
                    {
                        Table = table
                    };
                    
                    AddContext(cell.IndexedLocation, amountContext);

                    // If AddContext found the location already taken, this cell still maps to its
                    // new context here, and that context is in neither Nodes nor any same-amount
                    // group.
                    if (!contextGraph.CellsToContext.TryGetValue(cell, out _))
                    {
                        contextGraph.CellsToContext.Add(cell, amountContext);
                    }
                }
            }

            // Notes are found before sums are pruned, since RemoveNotesInSum reads each node's
            // IsNote flag; linking comes after pruning, so removed sums never reach a node.
            SetupNoteDetector();

            RemoveNotesInSum();

            EnrichGraphWithSums();

            SetupYearAndStatementDetectors(documentDisplayName);

            return contextGraph;
        }

        private void PopulateProperties(IDocument document, AlgorithmSettings algorithmSettings)
        {
            document.PopulateCachedDocumentData();
            this.algorithmSettings = algorithmSettings;

            dateIndexByPage = IndexUtils.SortIndexByPage(document.Indexes.DateIndex.Index,
                document.Indexes.NotInMainOrientation, document);
            amountIndexByPage = IndexUtils.SortIndexByPage(document.Indexes.AmountIndex.NoPartialsIndex,
                document.Indexes.NotInMainOrientation, document, true);

            stringIndexByPage = IndexUtils.SortIndexByPage(document.Indexes.StringIndex.Index,
                document.Indexes.NotInMainOrientation, document);

            // The accuracy settings are applied statically before BuildGraph calls
            // FindSumsForTable.
            MathematicalAccuracyService.Configure(algorithmSettings.MathematicalAccuracySettings);
        }

        void EnrichGraphWithSums()
        {
            // When an amount is the total or a part of several sums, its node keeps the last sum
            // assigned.
            foreach (Sum sum in contextGraph.SumsByTable.SelectMany(kvp => kvp.Value))
            {
                contextGraph.GetContext(sum.Total.IndexedLocation).TotalOfSum = sum;

                foreach (AmountCell part in sum.Parts)
                {
                    contextGraph.GetContext(part.IndexedLocation).PartOfSum = sum;
                }
            }
        }

        /// <summary>
        /// Removes a note from a found sum if it is either the total or a part of the sum
        /// </summary>
        void RemoveNotesInSum()
        {
            foreach (KeyValuePair<Table, List<Sum>> kvp in contextGraph.SumsByTable)
            {
                // Iterates over a copy, so sums can be removed from the live list inside the loop.
                foreach (Sum sum in kvp.Value.Select(t => t).ToList())
                {
                    if (contextGraph.GetContext(sum.Total.IndexedLocation).IsNote)
                    {
                        kvp.Value.Remove(sum);
                        continue;
                    }

                    // This check looks up parts by cell through CellsToContext, while the filter
                    // below looks them up by location through Nodes.
                    if (!sum.Parts.Any(s => contextGraph.GetContext(s).IsNote)) continue;

                    var partsWithoutNote = sum.Parts.Where(part => !contextGraph.GetContext(part.IndexedLocation).IsNote).ToList();

                    // For total 100 with parts 60, 30 and a note of 10, the parts become 60 and
                    // 30: their sum is 90, so Wrong is true and Deviation is 10.
                    if (partsWithoutNote.Count > 1)
                    {
                        sum.Parts = partsWithoutNote;

                        var sumParts = partsWithoutNote.Sum(part => part.Value);
                        sum.Wrong = sumParts != sum.Total.Value;
                        sum.Deviation = sum.Total.Value - sumParts;
                        // HasDeviation is set from InRangeOf, comparing the total with the new
                        // part sum using the configured MaxDeviation.
                        sum.HasDeviation = sum.Total.Value.InRangeOf(sumParts,
                            algorithmSettings.MathematicalAccuracySettings.MaxDeviation);
                    }
                    else
                    {
                        // A sum left with one or no non-note parts is removed entirely.
                        kvp.Value.Remove(sum);
                    }
                }
            }
        }

        private void AddContext(IndexedLocation location, AmountContext context)
        {
            // The first context for a location wins; later ones for the same location are ignored.
            if (contextGraph.Nodes.ContainsKey(location)) return;

            contextGraph.Nodes.Add(location, context);

            if (!contextGraph.SameAmountContextGroups.ContainsKey(context.Amount))
            {
                contextGraph.SameAmountContextGroups.Add(context.Amount, new List<AmountContext>());
            }

            contextGraph.SameAmountContextGroups[context.Amount].Add(context);

            // The node holds the same list instance that is stored in the graph, so amounts added
            // to the group later are visible from every member.
            context.SameAmountContextGroup = contextGraph.SameAmountContextGroups[context.Amount];
        }

        private void SetupYearAndStatementDetectors(string documentDisplayName)
        {
            contextGraph.DetectedYears = yearDetector.FindAndSetYears(contextGraph, algorithmSettings.YearDetectionSettings, dateIndexByPage, amountIndexByPage, documentDisplayName);
            contextGraph.StatementDetector = new StatementDetector(contextGraph);
        }

        private void SetupNoteDetector()
        {
            // The detector is chosen from the note settings, then searches the graph and the
            // amount and string indexes for notes.
            contextGraph.NoteDetector = noteDetectorContext
                .GetNoteDetector(algorithmSettings.NoteDetectionSettings, stringIndexByPage);

            contextGraph.NoteDetector
                .FindNotes(contextGraph, amountIndexByPage, stringIndexByPage, algorithmSettings.NoteDetectionSettings);
        }
    }
}
