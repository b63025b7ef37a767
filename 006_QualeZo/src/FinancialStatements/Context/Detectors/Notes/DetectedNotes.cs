/*
 * Holds the notes found for the consolidated statements and for the company statements, each keyed
 * by an int, plus the set of tables that refer to notes. Start and end pages come from the page of
 * the first note in each list; a null or empty dictionary yields sentinel pages instead.
 */
using System.Collections.Generic;
using System.Linq;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Models;

namespace QualeZo.FinancialStatements.Context.Detectors.Notes
{
    public class DetectedNotes
    {
        public Dictionary<int, List<Note>> ConsolidatedNotes { get; set; }
        /// <summary>
        /// Takes the smallest first-note page across all lists, e.g. first notes on pages 12, 14
        /// and 20 give 12; with no notes it returns int.MaxValue.
        /// </summary>
        public int ConsolidatedNotesStartPage =>
            ConsolidatedNotes?.Any() == true
                ? ConsolidatedNotes.Values.Min(note => note.First().PageNumber)
                : int.MaxValue;

        /// <summary>
        /// Same pages give 20 here; with no notes it returns int.MinValue + 1.
        /// </summary>
        public int ConsolidatedNotesEndPage =>
            ConsolidatedNotes?.Any() == true
                ? ConsolidatedNotes.Values.Max(note => note.First().PageNumber)
                : int.MinValue + 1;

        public Dictionary<int, List<Note>> CompanyNotes { get; set; }
        public int CompanyNotesStartPage =>
            CompanyNotes?.Any() == true
                ? CompanyNotes.Values.Min(note => note.First().PageNumber)
                : int.MaxValue;

        public int CompanyNotesEndPage =>
            CompanyNotes?.Any() == true
                ? CompanyNotes.Values.Max(note => note.First().PageNumber)
                : int.MinValue + 1;

        /// <summary>
        /// Get-only, so it is set only through the constructor.
        /// </summary>
        public HashSet<Table> TablesWithNotes { get; }

        public DetectedNotes(
            Dictionary<int, List<Note>> consolidatedNotes,
            Dictionary<int, List<Note>> companyNotes,
            HashSet<Table> tablesWithNotes
        )
        {
            ConsolidatedNotes = consolidatedNotes;
            CompanyNotes = companyNotes;
            TablesWithNotes = tablesWithNotes;
        }
    }
}
