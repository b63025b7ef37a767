/*
 * Checks amounts in statement tables against the notes they reference and reports whether each one
 * reappears there. Tables are walked in page order, and each is compared with the company notes if
 * it lies after the consolidated notes' end page, or with the consolidated notes otherwise. An
 * exact match of either sign gives a correct suggestion. If there is none, matches at thousand,
 * million and billion scales are tried. If those also fail, the suggestion is marked incorrect and
 * points at the first referenced note. FindSuggestions stores the graph and detector that the
 * virtual helpers read, so it must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Models;
using QualeZo.Utils;

namespace QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency
{
    public class InternalConsistencyContextAnalyzer : IInternalConsistencyContextAnalyzer
    {
        public IContextGraph ContextGraph { get; private set; }
        /// <summary>
        /// Holds null until FindSuggestions copies it from the graph.
        /// </summary>
        protected INoteDetector noteDetector;

        public List<InternalConsistencySuggestion> FindSuggestions(IContextGraph contextGraph)
        {
            ContextGraph = contextGraph;
            this.noteDetector = contextGraph.NoteDetector;
            var suggestions = new List<InternalConsistencySuggestion>();
            
            var orderedTables = this.ContextGraph.NoteDetector.DetectedNotes.TablesWithNotes.OrderBy(table => table.PageNumber);
            foreach (var table in orderedTables)
            {
                // A table on exactly the end page still uses the consolidated notes.
                var notes = table.PageNumber > this.ContextGraph.NoteDetector.DetectedNotes.ConsolidatedNotesEndPage 
                    ? this.ContextGraph.NoteDetector.DetectedNotes.CompanyNotes 
                    : this.ContextGraph.NoteDetector.DetectedNotes.ConsolidatedNotes;
                
                // A null or empty note set skips the whole table.
                if (notes?.Any() != true)
                {
                    continue;
                }
                
                foreach (var column in table.Columns)
                {
                    // Every cell in these columns must be an AmountCell, or Cast throws
                    // InvalidCastException.
                    var amountCells = column.Cells.OrderBy(cell => cell.Row).Cast<AmountCell>();
                    foreach (var amountCell in amountCells)
                    {
                        // The indexer throws KeyNotFoundException if a cell has no context in the
                        // graph.
                        AmountContext context = this.ContextGraph.CellsToContext[amountCell];
                        if (!ShouldGiveSuggestionForContext(context))
                        {
                            continue;
                        }

                        var correctNoteSuggestions = TryFindMatchesInDifferentScales(notes, context);

                        if (correctNoteSuggestions.Any())
                        {
                            suggestions.Add(new InternalConsistencySuggestion {
                                Context = context,
                                Indexes = correctNoteSuggestions,
                                Correct = true
                            });
                            // The continue keeps a matched amount from also getting an incorrect
                            // suggestion.
                            continue;
                        }

                        var wrongNoteSuggestion = FindWrongSuggestionForContext(context, notes);
                        suggestions.Add(new InternalConsistencySuggestion {
                            Context = context,
                            Indexes = new List<IndexedLocation> { wrongNoteSuggestion },
                            Correct = false
                        });
                    }
                }
            }
            return suggestions;
        }

        protected virtual List<IndexedLocation> FindNoteMatchesForContext(Dictionary<int, List<Note>> notes, AmountContext context, decimal amount)
        {
            // Only the first Note stored under each referenced number is searched, and the sign is
            // ignored, so an amount of 1500 matches a note value of -1500.
            return context.Notes.Where(note => notes.ContainsKey(note))
                .SelectMany(note => notes[note].First().AmountsInNote.Where(iv => iv.Value == amount || iv.Value == -amount)
                    .Select(i => i.IndexedLocation)).ToList();
        }

        protected virtual List<IndexedLocation> TryFindMatchesInDifferentScales(Dictionary<int, List<Note>> notes, AmountContext context) {
            var correctNoteSections = FindNoteMatchesForContext(notes, context, context.Amount);

            if (correctNoteSections.Any())
            {
                return correctNoteSections;
            }

            // Whole amounts below 10, such as 7, stop here. An amount like 7.5 goes on to the
            // scale search.
            if (Math.Abs(context.Amount) < 10 && context.Amount.GetSignificantDecimalPlaces() == 0)
            {
                return correctNoteSections;
            }

            // If there are no matches in the correct notes, 
            // we still have to flag the number in order to keep the context consistency
            var amounts = context.Notes.Where(note => notes.ContainsKey(note))
                .SelectMany(note => notes[note].First().AmountsInNote);

            decimal[] factors = new decimal[] { 0.001m, 0.000001m, 0.000000001m };

            foreach (decimal factor in factors)
            {
                // Each factor gets absolute values, and the first factor that yields any match
                // ends the search.
                correctNoteSections = amounts.Where(iv =>
                        NumberUtils.NumbersMatchInDifferentThousandsScale(Math.Abs(context.Amount), Math.Abs(iv.Value), factor))
                    .Select(i => i.IndexedLocation)
                    .ToList();

                if (correctNoteSections.Any())
                {
                    return correctNoteSections;
                }
            }

            // Here the list is empty, because the last factor found nothing.
            return correctNoteSections;
        }

        protected virtual IndexedLocation FindWrongSuggestionForContext(AmountContext context, Dictionary<int, List<Note>> notes)
        {
            // FirstOrDefault yields 0 when no note key is referenced, and 0 is treated as not
            // found.
            int firstNote = notes.Keys.FirstOrDefault(note => context.Notes.Contains(note));
            if (firstNote == 0) return null;
            return notes[firstNote].First().AmountIndexValue.IndexedLocation;
        }
        
        /// <summary>
        /// Only amounts from the current year that cite notes, are not notes themselves and lie on
        /// no note page get a suggestion.
        /// </summary>
        protected virtual bool ShouldGiveSuggestionForContext(AmountContext context) {
            return context != null &&
                context.HasNotes &&
                context.IsNote == false && 
                context.Year == this.ContextGraph.DetectedYears.CurrentYear &&
                !noteDetector.PageInNotes(context.Location.PageNumber, ContextGraph.NoteDetector.DetectedNotes.ConsolidatedNotes) &&
                !noteDetector.PageInNotes(context.Location.PageNumber, ContextGraph.NoteDetector.DetectedNotes.CompanyNotes);
        }
    }
}
