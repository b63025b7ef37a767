/*
 * Finds the numbered notes section of a financial statement and links table rows to note numbers.
 * FindNotes stores the context graph, the per-page amount and string indexes and the settings,
 * builds a case-insensitive regex from the note translations, and runs DetectNotes. DetectNotes
 * first copies note numbers from notes columns into cell contexts. It then measures each page's
 * column split, searches for a consolidated chain of notes from page 1, and searches for a company
 * chain after the page where the last consolidated note begins. Candidates are small whole numbers
 * with a short heading on the same line, grouped by prefix, pruned, chained backwards from the
 * highest number and ranked by BetterNotes. Each chosen note then collects the amounts that lie
 * between its number and the next note's number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Utils;

namespace QualeZo.FinancialStatements.Context.Detectors.Notes
{
    public class NoteDetector : INoteDetector
    {
        private IContextGraph contextGraph;
        /// <summary>
        /// Built in FindNotes and null until then, so FindNotesColumn and
        /// FindNotesAmountCellOnTableColumn need FindNotes to have run first.
        /// </summary>
        private Regex noteRegex;
        /// <summary>
        /// Both index arrays are read by page number: entry i is taken as page i, and entry 0 only
        /// supplies the document used for page sizes.
        /// </summary>
        private IndexForPage<decimal>[] amountIndexByPage;
        private IndexForPage<string>[] stringIndexByPage;
        /// <summary>
        /// Filled by EnrichNodesWithNoteNumbers with every table whose rows received note numbers,
        /// then handed to DetectedNotes.
        /// </summary>
        private HashSet<Table> TablesWithNotes { get; } = new HashSet<Table>();

        public NoteDetectionSettings Settings { get; private set; } = new NoteDetectionSettings();

        /// <summary>
        /// Keyed by note number; after FindNoteSections each list holds the one Note chosen for
        /// that number.
        /// </summary>
        private Dictionary<int, List<Note>> ConsolidatedNotes { get; set; }

        /// <summary>
        /// Assigned only when consolidated notes were found; otherwise it keeps the cleared value
        /// from the previous run, or null on the first run.
        /// </summary>
        private Dictionary<int, List<Note>> CompanyNotes { get; set; }

        public Dictionary<Table, string> TableLabels { get; } = new Dictionary<Table, string>();

        public DetectedNotes DetectedNotes { get; private set; }

        public void FindNotes(IContextGraph contextGraph, IndexForPage<decimal>[] amountIndexByPage,
            IndexForPage<string>[] stringIndexByPage, NoteDetectionSettings noteDetectionSettings)
        {
            // The instance keeps its collections between runs, so clearing them stops tables and
            // notes from a previous document from leaking into this run.
            TablesWithNotes?.Clear();
            ConsolidatedNotes?.Clear();
            CompanyNotes?.Clear();
            Settings = noteDetectionSettings;
            // Matches any label that contains one of the translations anywhere, ignoring case.
            noteRegex = new Regex(BuildOptionsRegex(Settings.NoteTranslations), RegexOptions.IgnoreCase);
            this.amountIndexByPage = amountIndexByPage;
            this.stringIndexByPage = stringIndexByPage;
            this.contextGraph = contextGraph;

            DetectNotes();
        }

        public void DetectNotes()
        {
            // Copies note numbers from notes columns into the context graph; the section search
            // below does not read these values.
            EnrichNodesWithNoteNumbers();
            var twoColumnLayoutPages = DetermineTwoColumnLayouts(stringIndexByPage);
            ConsolidatedNotes = FindNoteSections(amountIndexByPage, stringIndexByPage, twoColumnLayoutPages);
            if (ConsolidatedNotes != null && ConsolidatedNotes.Any())
            {
                // The company search starts one page after the highest first page among the
                // consolidated notes; for example, if the consolidated notes begin on pages 12 to
                // 30, the search starts on page 31.
                CompanyNotes = FindNoteSections(amountIndexByPage, stringIndexByPage, twoColumnLayoutPages,
                    ConsolidatedNotes.Values.Max(note => note.First().PageNumber) + 1, false);
            }

            // Runs only after both sections are chosen, because each note's amount range ends at
            // the next note in the same section.
            AddAmountsForNotes(ConsolidatedNotes, amountIndexByPage, twoColumnLayoutPages);
            AddAmountsForNotes(CompanyNotes, amountIndexByPage, twoColumnLayoutPages);

            DetectedNotes = new DetectedNotes(ConsolidatedNotes, CompanyNotes, TablesWithNotes);
        }

        public bool IsNumberWithFootnote(string text) 
        {
            // The first footnote in Settings order that the text ends with is the one that gets
            // stripped.
            var footnote = Settings.PossibleFootNotes.FirstOrDefault(footnote => text.EndsWith(footnote));
            if (footnote == null)
            {
                return false;
            }

            // For example, with footnote "*", "12*" leaves "12" and returns true, while "*" alone
            // leaves nothing and returns false.
            var textWithoutFootnote = text.Substring(0, text.Length - footnote.Length);
            if (textWithoutFootnote.Length > 0)
            {
                return textWithoutFootnote.All(c => char.IsDigit(c) || char.IsWhiteSpace(c));
            }

            return false;
        }

        public RowOrColumn FindNotesColumn(Table table)
        {
            // This counts whitespace characters rather than words: a label such as "Note ref" has
            // one whitespace character, so it passes when the limit is 1 or more.
            return table.Columns.FirstOrDefault(col =>
                col.Label != null
                && col.Label.Count(c => char.IsWhiteSpace(c)) <= Settings.MaxNoteColumnHeaderWords
                && noteRegex.IsMatch(col.Label)
            );
        }

        public List<AmountCell> FindNotesAmountCellOnTableColumn(Table table)
        {
            // Unlike FindNotesColumn, this uses every column that matches, not only the first, and
            // returns the amount cells of all of them.
            return table.Columns.Where(col => col != null && col.Label != null &&
                                              col.Label.Count(c => char.IsWhiteSpace(c)) <= Settings.MaxNoteColumnHeaderWords &&
                                              noteRegex.IsMatch(col.Label)).ToList().SelectMany(col => col.GetCells<AmountCell>()).ToList();
        }

        /// <summary>
        /// The note number must be a key of notes. For example, note 3 starting on page 20 and note
        /// 4 starting on page 22 gives (20, 22). The last note instead spans LastNoteMaxPages pages
        /// past its own start, and callers treat the end page as inclusive.
        /// </summary>
        public (int startPage, int endPage) GetNotePages(Dictionary<int, List<Note>> notes, Note note)
        {
            var startPage = notes[note.Number].First().PageNumber;
            var endPage = notes.ContainsKey(note.Number + 1)
                ? notes[note.Number + 1].First().PageNumber
                : notes[note.Number].First().PageNumber + Settings.LastNoteMaxPages;

            return (startPage, endPage);
        }

        public bool PageInNotes(int page, Dictionary<int, List<Note>> notes)
        {
            if (notes == null || !notes.Any())
            {
                return false;
            }
            // Only the first page of each note is compared, so pages after the start of the last
            // note count as outside the notes.
            if (notes.Values.Min(note => note.First().PageNumber) > page)
            {
                return false;
            }

            if (notes.Values.Max(note => note.First().PageNumber) < page)
            {
                return false;
            }

            return true;
        }

        private Dictionary<int, float> DetermineTwoColumnLayouts(IndexForPage<string>[] stringIndexByPage)
        {
            // Page sizes come from the document of the first string index.
            var widthHeightByPage = stringIndexByPage[0].Document.GetWidthHeightByPage();
            var twoColumnLayoutPages = new Dictionary<int, float>();
            foreach (var indexesForPage in stringIndexByPage)
            {
                // Page 0 has no entry in the result, so later lookups by page number expect pages
                // to start at 1.
                if (indexesForPage.PageNumber == 0)
                {
                    continue;
                }

                // The returned bool is ignored and only centerLine is stored; other code in this
                // class treats a center line of -1 as a single-column page.
                IndexUtils.PageHasTwoColumnLayout(indexesForPage, widthHeightByPage[indexesForPage.PageNumber].width,
                    widthHeightByPage[indexesForPage.PageNumber].height, out var centerLine);
                twoColumnLayoutPages.Add(indexesForPage.PageNumber, centerLine);
            }

            return twoColumnLayoutPages;
        }

        private void AddAmountsForNotes(Dictionary<int, List<Note>> notes, IndexForPage<decimal>[] amountIndexByPage, Dictionary<int, float> twoColumnLayoutPages)
        {
            if (notes == null || !notes.Any())
            {
                return;
            }
            // The order of this list sets each note's successor: the entry at index + 1 is taken
            // as the next note.
            var notesList = notes.ToList();
            for (var index = 0; index < notesList.Count; index++)
            {
                // Only the first candidate for each note number is used as the note's anchor.
                var note = notesList[index].Value.First();
                var (startPage, endPage) = GetNotePages(notes, note);

                var amounts = new List<IndexValue<decimal>>();
                for (var i = startPage; i <= endPage; i++)
                {
                    // The end page can run past the last indexed page (for example, via
                    // LastNoteMaxPages on the last note), so the loop stops at the end of the
                    // array.
                    if (amountIndexByPage.Length <= i)
                    {
                        break;
                    }

                    // Pages missing from the layout map get -1, so no column split is applied on
                    // them.
                    var centerLine = twoColumnLayoutPages.ContainsKey(i) ? twoColumnLayoutPages[i] : -1;
                    var amountsOnPage = amountIndexByPage[i].ToIndexValues();

                    // The last note has no following note to bound it, so it takes every amount
                    // after its number until its end page.
                    if (index == notesList.Count - 1)
                    {
                        amounts.AddRange(amountsOnPage.Where(iv =>
                            IndexUtils.LocationOnLineBeforeOtherLocation(note.AmountIndexValue, iv, centerLine)));
                    }
                    else
                    {
                        amounts.AddRange(amountsOnPage.Where(iv =>
                            IndexUtils.LocationOnLineBeforeOtherLocation(note.AmountIndexValue, iv, centerLine) &&
                            IndexUtils.LocationOnLineBeforeOtherLocation(iv,
                                notesList[index + 1].Value.First().AmountIndexValue, centerLine)));
                    }
                }

                note.AmountsInNote = amounts;
            }
        }

        private void EnrichNodesWithNoteNumbers()
        {
            // For each page, tables with a notes column of their own get notes applied within the
            // table. A table without one may borrow notes from a separate single-column notes
            // table on the same page.
            contextGraph.TablesByPage.ToList().ForEach(kvp =>
            {
                // This query is lazy and runs again each time TryMatchWithSingleNotesColumn
                // enumerates it.
                var singleColumnTable = kvp.Value.Where(table => table.Columns.Count == 1 && FindNotesColumn(table) != null);
                foreach (var table in kvp.Value)
                {
                    var notesAmountCell = FindNotesAmountCellOnTableColumn(table);
                    if (notesAmountCell == null || !notesAmountCell.Any())
                    {
                        // A match is accepted only when the two tables can be paired without
                        // another table lying between them.
                        var notesTable = TryMatchWithSingleNotesColumn(table, kvp.Value, singleColumnTable);
                        if (notesTable != null)
                        {
                            ApplyNotesToOtherTableContext(notesTable.Columns.First(), table);
                            TablesWithNotes.Add(table);
                        }
                        continue;
                    }
                    ApplyNotesToTableContext(notesAmountCell);
                    TablesWithNotes.Add(table);
                }
            });
        }

        private Table TryMatchWithSingleNotesColumn(Table table, IEnumerable<Table> allTablesOnPage, IEnumerable<Table> noteTables)
        {
            if (noteTables.Any())
            {
                // The union of both data bounds covers the space between the two tables; any other
                // table touching it means they are not side by side.
                var tableBounds = table.GetDataBounds();
                foreach (var noteTable in noteTables)
                {
                    var noteTableBounds = noteTable.GetDataBounds();

                    var union = RectangleF.Union(tableBounds, noteTableBounds);

                    // All note tables are excluded from the check, so another notes column that
                    // lies in between does not block the match.
                    if (!allTablesOnPage.Without(table).Without(noteTables).Any(t => t.GetDataBounds().IntersectsWith(union)))
                    {
                        return noteTable;
                    }
                }
            }

            return null;
        }

        private void ApplyNotesToTableContext(List<AmountCell> notesAmountCell)
        {
            foreach (var cell in notesAmountCell)
            {
                // The notes cell's horizontal axis is its row in the same table.
                var row = ContextUtils.GetAxisForCell(cell, vertical: false);
                SetNoteToRow(row, cell);
            }
        }

        private void ApplyNotesToOtherTableContext(RowOrColumn notesColumn, Table table)
        {
            var notesCells = notesColumn.GetCells<AmountCell>();
            foreach (var row in table.Rows)
            {
                var rowBounds = row.GetRectangle();
                // A row gets the first notes cell whose vertical span overlaps the row's span,
                // with 0.9 passed as the overlap factor.
                var notesCell = notesCells.FirstOrDefault(cell => NumberUtils.CoordsOverlap(cell.Rectangle.Top, cell.Rectangle.Bottom,
                    rowBounds.Top, rowBounds.Bottom, 0.9f));
                if (notesCell != null)
                {
                    SetNoteToRow(row, notesCell, true);
                }
            }
        }

        private void SetNoteToRow(RowOrColumn row, AmountCell notesCell, bool differentTable = false)
        {
            // A value such as 12.3 can carry more than one note number; see ParseNoteNumbers.
            var notes = ParseNoteNumbers(notesCell.Value);

            // Within the same table, the notes cell's own column is skipped. For a separate notes
            // table, the notes column is not part of the row, so every amount cell takes the
            // numbers.
            var rowCells = row.GetCells<AmountCell>()
                .Where(rowCell => differentTable || rowCell.Column != notesCell.Column).ToList();

            foreach (var rowCell in rowCells)
            {
                // Every cell in the row shares the same array instance.
                contextGraph.GetContext(rowCell).Notes = notes;
            }

            // Marking the notes cell keeps its value from being treated as an ordinary amount.
            contextGraph.GetContext(notesCell).IsNote = true;
        }

        private int[] ParseNoteNumbers(decimal value)
        {
            try
            {
                // Whole numbers inside int range give a single note number.
                if (value % 1 == 0 && value <= int.MaxValue && value >= int.MinValue)
                {
                    return new []{(int) value};
                }

                var result = new List<int>();
                // Other values are rounded to two decimals and split at the point. For example,
                // 12.3 becomes "12.30" and gives [12, 30], and -3.1 becomes "-3.10" and gives [3,
                // 10].
                var stringVal = value.ToString("0.00", CultureInfo.InvariantCulture);

                foreach (var s in stringVal.Split('.'))
                {
                    if (int.TryParse(s, out var num))
                    {
                        result.Add(Math.Abs(num));
                    }
                    else
                    {
                        // A part that does not parse as an int, such as a whole number too large
                        // for int, gives an empty result instead of a partial one.
                        return Array.Empty<int>();
                    }
                }

                return result.ToArray();
            }
            catch (Exception ex)
            {
                // A failure is logged and treated as "no notes", so one bad cell never stops
                // detection.
                CoreGlobals.Logger.Error("NoteDetector ParseNoteNumbers", ex);
                return Array.Empty<int>();
            }
        }

        private static string BuildOptionsRegex(string[] options)
        {
            var s = new StringBuilder();
            // Produces ".*(a|b|c).*". The options are inserted unescaped, so each one acts as a
            // regex pattern, and an empty array gives ".*().*", which matches any text.
            s.Append(".*(");
            for (var index = 0; index < options.Length; index++)
            {
                s.Append((index != 0 ? "|" : "") + options[index]);
            }

            s.Append(").*");

            var output = s.ToString();
            return output;
        }

        private Dictionary<int, List<Note>> FindNoteSections(IndexForPage<decimal>[] amountIndexByPage, IndexForPage<string>[] stringIndexByPage, Dictionary<int, float> twoColumnLayoutPages, int fromPage = 1, bool isConsolidated = true)
        {
            // Page sizes are needed by FindBestNextNote to measure distances between lines.
            var widthHeightByPage = amountIndexByPage[0].Document.GetWidthHeightByPage();

            // Candidates are grouped by the text before the number, so chains headed "Note" and
            // chains headed otherwise are judged separately. A group is dropped when its
            // lowercased prefix contains a forbidden text, so forbidden prefixes must be lowercase
            // to match.
            var candidates = FindPossibleNotes(stringIndexByPage, amountIndexByPage, twoColumnLayoutPages, fromPage)
                .GroupBy(note => note.GetPrefix())
                .Where(group =>
                    !Settings.ForbiddenPrefixes.Any(text => group.Key.ToLower().Contains(text)));
            var bestNotes = new List<Note>();

            foreach (var candidatesGroup in candidates)
            {
                var candidatesByNoteNumber = candidatesGroup
                    .GroupBy(note => note.Number).OrderBy(g => g.Key)
                    .ToDictionary(g => g.Key, g => g.ToList());
                // This counts distinct note numbers, not candidates: ten candidates all numbered 4
                // count as one.
                if (candidatesByNoteNumber.Count < Settings.MinAmountOfNotes)
                {
                    continue;
                }

                // Candidates that cannot follow every lower number in reading order are removed
                // before chaining.
                RemoveImpossibleNoteLocations(candidatesByNoteNumber, twoColumnLayoutPages);

                var notes = FindBestNotes(candidatesByNoteNumber, twoColumnLayoutPages, widthHeightByPage, isConsolidated);

                // Each prefix group's best chain competes with the best chain so far.
                bestNotes = GetBetterNotes(bestNotes, notes, isConsolidated);
            }

            // If no chain reaches MinAmountOfNotes, the result is an empty dictionary, not null.
            if (bestNotes != null && bestNotes.Count >= Settings.MinAmountOfNotes)
            {
                return bestNotes.GroupBy(note => note.Number).ToDictionary(note => note.Key, note => note.ToList());
            }

            return new Dictionary<int, List<Note>>();
        }

        private List<Note> FindPossibleNotes(IndexForPage<string>[] stringIndexByPage, IndexForPage<decimal>[] amountIndexByPage, Dictionary<int, float> twoColumnLayoutPages, int fromPage)
        {
            var noteCandidates = new List<Note>();
            var singleColumnTables = new HashSet<Table>();

            // Single-column tables whose cells are all note-sized amounts (for example, a detached
            // notes column) are the only tables whose amounts may still count as note numbers.
            foreach (var table in contextGraph.TablesByPage.SelectMany(kvp => kvp.Value))
            {
                // The check passes only when no cell is a non-amount or an amount outside the
                // note-number range.
                if (table.Columns.Count == 1 && table.Cells.Count < Settings.MaxAllowedTableColumnSize
                    && !table.Cells.Any(c => !(c is AmountCell amountCell) || !IsNoteNumber(amountCell.Value)))
                {
                    singleColumnTables.Add(table);
                }
            }

            foreach (var indexesForPage in amountIndexByPage)
            {
                if (indexesForPage.Count == 0 || indexesForPage.PageNumber < fromPage)
                {
                    continue;
                }

                for (var i = 0; i < indexesForPage.Count; i++)
                {
                    var indexValue = indexesForPage.GetIndexValue(i);
                    // Amounts inside other tables are skipped, because table values such as 12 are
                    // far more common than note headings there.
                    if (!IsNoteNumber(indexValue.Value) || !NotPartOfTableOrAllowed(indexValue, singleColumnTables))
                    {
                        continue;
                    }

                    // On a two-column page, only text on the same side of the center line counts
                    // as the same line.
                    var textOnLine = IndexUtils.GetIndexesOnLineTwoColumnLayout(stringIndexByPage[indexesForPage.PageNumber], indexValue.Rectangle,
                        twoColumnLayoutPages[indexesForPage.PageNumber]);
                    if (!IsPossibleNote(indexesForPage.GetIndexValue(i), indexesForPage, textOnLine, twoColumnLayoutPages[indexesForPage.PageNumber]))
                    {
                        continue;
                    }
                    // The label's words are sorted from left to right. The sign is dropped, so -7
                    // becomes note 7, and the page is taken from the first text on the line.
                    noteCandidates.Add(new Note()
                    {
                        Label = textOnLine.OrderBy(iv => iv.Rectangle.Left).ToList(),
                        PageNumber = textOnLine.First().IndexedLocation.PageNumber,
                        Number = (int) Math.Abs(indexValue.Value),
                        AmountIndexValue = indexValue
                    });
                }
            }

            return noteCandidates;
        }

        private bool NotPartOfTableOrAllowed(IndexValue<decimal> possibleNoteNumber, HashSet<Table> allowedTables)
        {
            // An amount with no context belongs to no table and is allowed.
            var context = contextGraph.GetContext(possibleNoteNumber.IndexedLocation);
            if (context == null)
            {
                return true;
            }

            return allowedTables.Contains(context.Table);
        }

        private bool IsPossibleNote(IndexValue<decimal> possibleNoteNumber, IndexForPage<decimal> amountIndexForPage, List<IndexValue<string>> textOnLine, double centerLine)
        {
            // Collects the other amounts on the candidate's line, leaving out the candidate itself
            // by its rectangle.
            var amountsOnLine = IndexUtils
                .GetIndexesOnLine(amountIndexForPage, possibleNoteNumber.Rectangle)
                .Without(v => v.Rectangle, possibleNoteNumber.Rectangle).ToList();

            // Only amounts on the candidate's side of the split count; the side is chosen by
            // whether the candidate's right edge lies left of the center line.
            if (centerLine != -1)
            {
                amountsOnLine = possibleNoteNumber.Rectangle.Right < centerLine
                    ? amountsOnLine.Where(iv => iv.Rectangle.Right < centerLine).ToList()
                    : amountsOnLine.Where(iv => iv.Rectangle.Left > centerLine).ToList();
            }

            // One other amount, such as a page number, is tolerated. Two or more point to a row of
            // figures rather than a heading.
            if (amountsOnLine.Count > 1)
            {
                return false;
            }

            // At least two words are needed on the line.
            if (textOnLine.Count < 2)
            {
                return false;
            }

            // A heading must have some text starting to the right of the number.
            if (!textOnLine.Any(rect => rect.Rectangle.Left > possibleNoteNumber.Rectangle.Left))
            {
                return false;
            }

            // Words before the number (a keyword such as "Note") are limited to MaxNoteKeyWords.
            // For example, "Note 5 Revenue" has one word before the 5.
            if (textOnLine.Count(rect => rect.Rectangle.Left < possibleNoteNumber.Rectangle.Left) >
                Settings.MaxNoteKeyWords)
            {
                return false;
            }

            // Words ending right of the number form the heading, which is limited to
            // MaxNoteLabelWords.
            if (textOnLine.Count(rect => rect.Rectangle.Right > possibleNoteNumber.Rectangle.Right) >
                Settings.MaxNoteLabelWords)
            {
                return false;
            }

            return true;
        }

        private bool IsNoteNumber(decimal amount)
        {
            // Accepts whole numbers from 1 to 99 or from -99 to -1. For example, 12 and -7 pass,
            // while 0, 100 and 3.5 fail.
            bool isBigEnough = amount >= 1 && amount < 100 && !NumberUtils.HasDecimals(amount);
            bool isSmallEnough = amount <= -1 && amount > -100 && !NumberUtils.HasDecimals(amount);

            return isBigEnough || isSmallEnough;
        }

        private void RemoveImpossibleNoteLocations(Dictionary<int, List<Note>> input, Dictionary<int, float> twoColumnLayoutPages)
        {
            // Keys are worked in ascending order, and removals made for lower keys affect the
            // checks for higher ones.
            foreach (var key in input.Keys.ToList())
            {
                foreach (var candidate in input[key].ToList())
                {
                    // Looks for a lower note number that has no candidate lying before this one in
                    // reading order. If such a number has lost all of its candidates, it fails for
                    // every higher candidate.
                    var failingKey = input.Keys.FirstOrDefault(key2 => key2 < key && !input[key2].Any(candidate2 =>
                        IndexUtils.LocationOnLineBeforeOtherLocation(candidate2.AmountIndexValue,
                            candidate.AmountIndexValue, twoColumnLayoutPages[candidate2.PageNumber])));

                    // 0 is the default returned when no lower key fails; it cannot be a real key,
                    // because note numbers are at least 1.
                    if (failingKey != 0)
                    {
                        input[key].Remove(candidate);
                    }
                }
            }
        }

        private List<Note> FindBestNotes(Dictionary<int, List<Note>> candidates, Dictionary<int, float> twoColumnLayoutPages, Dictionary<int, (double width, double height)> widthHeightByPage, bool isConsolidated)
        {
            var notes = new List<Note>();

            if (candidates.Count < Settings.MinAmountOfNotes)
            {
                return notes;
            }

            // Chains are built backwards, starting from each number in turn, highest first; this
            // sequence is enumerated again on each use.
            var allStartNotes = candidates.Keys.OrderByDescending(i => i);

            foreach (var startNote in allStartNotes)
            {
                // The candidates of the start number are tried from the earliest page.
                foreach (var startNoteCandidate in candidates[startNote].OrderBy(c => c.PageNumber))
                {
                    var previousNote = startNoteCandidate;

                    var tempNotes = new List<Note>{previousNote};
                    var noteFailCount = 0;

                    // Walks the lower numbers in descending order. On a miss, previousNote stays
                    // the same, so the next lower number is searched for before the same note.
                    foreach (var noteNumber in allStartNotes.SkipWhile(i => i >= startNote))
                    {
                        var nextNote = FindBestNextNote(previousNote, candidates[noteNumber], twoColumnLayoutPages ,widthHeightByPage);
                        if (nextNote == null)
                        {
                            // Up to MaxNotesNotFound numbers may be skipped; the next miss ends
                            // the chain. For example, with a limit of 1, missing notes 7 and 6
                            // stops the chain at 7.
                            noteFailCount++;
                            if (noteFailCount <= Settings.MaxNotesNotFound)
                            {
                                continue;
                            }
                            
                            break;
                        }

                        previousNote = nextNote;
                        tempNotes.Add(previousNote);
                    }

                    // Each chain is ranked by BetterNotes against the best chain so far.
                    if (BetterNotes(notes, tempNotes, isConsolidated))
                    {
                        notes = tempNotes;
                    }

                    // A chain that covers every number cannot be beaten on coverage. This stops
                    // only the inner loop, so each remaining start number still tries at least one
                    // candidate.
                    if (notes.Count == candidates.Count)
                    {
                        break;
                    }
                }
            }

            // The chain was built from high numbers to low, so reversing it gives ascending order.
            notes.Reverse();
            return notes;
        }

        private Note FindBestNextNote(Note previousNote, IEnumerable<Note> nextNoteCandidates,
            Dictionary<int, float> twoColumnLayoutPages, Dictionary<int, (double width, double height)> widthHeightByPage)
        {
            // The candidate that follows in the chain must appear before this note in reading
            // order.
            var previousNoteHeight = previousNote.AmountIndexValue.Rectangle.Height;

            // Only candidates before the given note whose number height is within 15% of its
            // height are kept. For example, a 10-point number accepts heights from 8.5 to 11.5.
            // The kept candidates are sorted nearest first.
            var notesBelow = nextNoteCandidates
                .Where(c => IndexUtils.LocationOnLineBeforeOtherLocation(c.AmountIndexValue, previousNote.AmountIndexValue, twoColumnLayoutPages[c.PageNumber]))
                .Where(c => c.AmountIndexValue.Rectangle.Height >= 0.85f * previousNoteHeight 
                            && c.AmountIndexValue.Rectangle.Height <= 1.15f * previousNoteHeight)
                .OrderBy(c =>
                        IndexUtils.GetDistanceBetweenLines(c.AmountIndexValue,
                            previousNote.AmountIndexValue, twoColumnLayoutPages, widthHeightByPage)).ToList();

            if (!notesBelow.Any())
            {
                return null;
            }

            var newHopefulNextNote = notesBelow.First();

            // Later candidates are compared with the label of the nearest candidate; this value is
            // not updated inside the loop.
            var previousLabel = newHopefulNextNote.GetLabel();

            // Moves on to farther candidates while their label equals, or is a prefix of, the
            // nearest label, or the reverse. For example, with "Revenue", "Revenue recognition"
            // and "Taxes" in that order, the second is returned.
            foreach (var note in notesBelow.Skip(1))
            {
                var noteLabel = note.GetLabel();
                if (noteLabel == previousLabel || previousLabel.StartsWith(noteLabel) || noteLabel.StartsWith(previousLabel))
                {
                    newHopefulNextNote = note;
                    continue;
                }

                break;
            }

            return newHopefulNextNote;
        }

        private bool NoteTranslationInText(string text)
        {
            // Only the text is lowercased, so a translation matches here only if it is itself
            // lowercase.
            return Settings.NoteTranslations.Any(nt => text.ToLower().Contains(nt));
        }

        private bool BetterNotes(List<Note> oldNotes, List<Note> newNotes, bool isConsolidated)
        {
            // A chain must include one of notes 1 to 3.
            if (!newNotes.Any() || newNotes.Min(note => note.Number) > 3)
            {
                return false;
            }
            var minPages = isConsolidated ? Settings.MinPagesConsolidatedNotes : Settings.MinPagesCompanyNotes;

            // The page span counts both end pages; for example, notes on pages 40 to 42 span 3
            // pages.
            if (newNotes.Max(note => note.PageNumber) - newNotes.Min(note => note.PageNumber) + 1 < minPages)
            {
                return false;
            }

            if (!oldNotes.Any())
            {
                return true;
            }

            // The score is the number of notes, minus the numbers below the lowest number, minus
            // the numbers missing from the chain. For example, notes 1 to 10 give 10 - 0 - 1 = 9,
            // because GetMissingNoteNumbersCount also counts 11. Notes 2 to 10 give 9 - 1 - 2 = 6.
            var oldAmountOfPages = oldNotes.Any()
                ? oldNotes.Count - (oldNotes.Min(note => note.Number) - 1) - GetMissingNoteNumbersCount(oldNotes)
                : int.MinValue + 1;

            var newAmountOfPages = newNotes.Count - (newNotes.Min(note => note.Number) - 1) -
                                   GetMissingNoteNumbersCount(newNotes);
            if (oldAmountOfPages != newAmountOfPages)
            {
                return oldAmountOfPages < newAmountOfPages;
            }

            var oldNoteNumberLabel = oldNotes[0].GetPrefix();
            var newNoteNumberLabel = newNotes[0].GetPrefix();
            // On a tied score, a prefix that contains a note translation is preferred over one
            // that does not.
            if (oldNoteNumberLabel != newNoteNumberLabel && NoteTranslationInText(newNoteNumberLabel) &&
                !NoteTranslationInText(oldNoteNumberLabel))
            {
                return true;
            }

            // If the tie remains, the more compact chain (the smaller page span) wins; an equal
            // span keeps the old chain.
            var oldNoteRange = oldNotes.Any()
                ? oldNotes.Max(note => note.PageNumber) - oldNotes.Min(note => note.PageNumber)
                : int.MaxValue;
            return (newNotes.Max(note => note.PageNumber) - newNotes.Min(note => note.PageNumber) < oldNoteRange);
        }

        private List<Note> GetBetterNotes(List<Note> oldNotes, List<Note> newNotes, bool isConsolidated)
        {
            if (!BetterNotes(oldNotes, newNotes, isConsolidated))
            {
                return oldNotes;
            }

            return newNotes;
        }

        private int GetMissingNoteNumbersCount(List<Note> notes)
        {
            var notesByNumber = notes.GroupBy(n => n.Number, n => n)
                .ToDictionary(g => g.Key, g => g.ToList());

            var allKeys = notesByNumber.Keys;

            // Checks the numbers from 1 through max + 1. For example, {1, 2, 4} checks 1 to 5 and
            // counts 3 and 5, giving 2.
            return Enumerable.Range(1, allKeys.Max() + 1).Count(i => !notesByNumber.ContainsKey(i) || !notesByNumber[i].Any());
        }

        public List<IndexValue<decimal>> TryToFindAmountWithMatchingLabel(AmountContext context)
        {
            return new List<IndexValue<decimal>>();
        }

        public bool IsAmountLabelMatching(AmountContext context, IndexValue<decimal> amount)
        {
            return false;
        }
    }
}
