/*
 * Finds note references in financial-statement tables and the note sections they point to, and
 * records both in a shared context graph. FindNotes resets state, builds the note regex and stores
 * the indexes and graph, then runs DetectNotes: table rows and note-only columns are scanned
 * first, which marks note cells, sets Notes on amount contexts and fills TablesWithNotes. Note
 * headings are then located from page 1 and, if any are found, again from the page where the
 * consolidated-notes header appears. Each note is then given the amounts lying between its heading
 * and the next. The public label-matching and section-lookup methods read the regex, settings and
 * page indexes that FindNotes stores, so they are meaningful only after a FindNotes call.
 */
using QualeZo.Models;
using QualeZo.Models.Settings;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Indexes;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.FinancialStatements.Context.Detectors.Notes
{
    public class JapaneseNoteDetector : INoteDetector
    {
        /// <summary>
        /// Tables that gained note numbers, either from a notes row or from a neighbouring
        /// single-column notes table. FindTableLabelsOnPages later skips every page holding one of
        /// these tables.
        /// </summary>
        private HashSet<Table> TablesWithNotes { get; } = new HashSet<Table>();
        public NoteDetectionSettings Settings { get; private set; } = new NoteDetectionSettings();
        /// <summary>
        /// Maps each table in TablesWithNotes to the label built by ExtractTableLabel; cleared and
        /// rebuilt by FindAndSetTableLabels, and tables with no caption line anywhere get no entry.
        /// </summary>
        public Dictionary<Table, string> TableLabels { get; } = new Dictionary<Table, string>();

        protected IContextGraph contextGraph;
        protected Regex noteRegex;
        /// <summary>
        /// Both index arrays are read by position using a page number, so position and PageNumber
        /// must agree for every page.
        /// </summary>
        protected IndexForPage<decimal>[] amountIndexByPage;
        protected IndexForPage<string>[] stringIndexByPage;
        /// <summary>
        /// Keyed by note number; the list holds every candidate heading that carried that number
        /// and received a table label.
        /// </summary>
        private Dictionary<int, List<Note>> ConsolidatedNotes { get; set; }
        /// <summary>
        /// Reassigned only when consolidated notes were found; otherwise it stays null on a first
        /// run or remains the dictionary emptied at the start of FindNotes.
        /// </summary>
        private Dictionary<int, List<Note>> CompanyNotes { get; set; }
        public DetectedNotes DetectedNotes { get; set; }

        public void FindNotes(IContextGraph contextGraph, IndexForPage<decimal>[] amountIndexByPage, IndexForPage<string>[] stringIndexByPage, NoteDetectionSettings noteDetectionSettings)
        {
            TablesWithNotes?.Clear();
            ConsolidatedNotes?.Clear();
            CompanyNotes?.Clear();
            Settings = noteDetectionSettings;

            // Translations are joined unescaped into ".*(a|b).*", so any regex metacharacters in
            // them act as pattern syntax; matching ignores case.
            noteRegex = new Regex(BuildOptionsRegex(Settings.NoteTranslations), RegexOptions.IgnoreCase);
            this.amountIndexByPage = amountIndexByPage;
            this.stringIndexByPage = stringIndexByPage;
            this.contextGraph = contextGraph;
            DetectNotes();
        }

        /// <summary>
        /// Returns the first column whose label matches the note regex and has at most
        /// MaxNoteColumnHeaderWords whitespace characters; it counts spaces, not words, so with a
        /// limit of 1 the label "Note No" (one space) passes and "Note Ref No" (two spaces) does
        /// not.
        /// </summary>
        public RowOrColumn FindNotesColumn(Table table)
        {
            RowOrColumn notesColumn = table.Columns
                .FirstOrDefault(col => col.Label != null &&
                    col.Label.Count(c => char.IsWhiteSpace(c)) <= Settings.MaxNoteColumnHeaderWords &&
                    noteRegex.IsMatch(col.Label));

            return notesColumn != null ? notesColumn : null;
        }

        /// <summary>
        /// Uses the same label filter as FindNotesColumn but keeps every matching column and
        /// flattens all of their amount cells into one list.
        /// </summary>
        public List<AmountCell> FindNotesAmountCellOnTableColumn(Table table)
        {
            return table.Columns
                .Where(col => col != null && 
                    col.Label != null && 
                    col.Label.Count(c => char.IsWhiteSpace(c)) <= Settings.MaxNoteColumnHeaderWords &&
                    noteRegex.IsMatch(col.Label))
                        .ToList()
                        .SelectMany(col => col.GetCells<AmountCell>())
                        .ToList();
        }
        
        /// <summary>
        /// For each row, collects string locations on the table's page whose rounded centre Y is
        /// within 5 of the row's rounded data centre, then checks them against each note
        /// translation. A row is kept when the first location containing a translation intersects
        /// the table's data bounds. The row is then processed once for every translation that
        /// matches, so it can be added and processed more than once. The list is never null, only
        /// possibly empty.
        /// </summary>
        public List<RowOrColumn> FindNotesRow(Table table)
        {
            var notesRows = new List<RowOrColumn>();
            foreach (RowOrColumn row in table.Rows)
            {
                int yCoord = (int)Math.Round(row.GetDataRectangle().CalculateCenterY());
                List<IndexedLocation> indexLocations = stringIndexByPage[table.PageNumber].IndexedLocations.Where(loc => ((int)Math.Round(loc.ToRectangleF().CalculateCenterY())).InRangeOf(yCoord, 5)).ToList();

                if (indexLocations is not null && indexLocations.Any())
                {
                    foreach (var note in Settings.NoteTranslations)
                    {
                        List<IndexedLocation> indexesWithNotesAnnotator = indexLocations.Where(i => i.Text.Contains(note)).ToList();
                        if (indexesWithNotesAnnotator is not null && indexesWithNotesAnnotator.Any())
                        {
                            // Only the first location that contains the translation is tested for
                            // overlap with the table; later ones are passed on to
                            // ApplyNotesFromRow without that check.
                            if (table.GetDataBounds().IntersectsWith(indexesWithNotesAnnotator.FirstOrDefault().ToRectangleF()))
                            {
                                ApplyNotesFromRow(table, row, indexesWithNotesAnnotator);
                                notesRows.Add(row);
                            }
                        }
                    }
                }
            }

            return notesRows;
        }

        /// <summary>
        /// The first footnote in PossibleFootNotes that ends the text is removed, so list order
        /// decides which suffix is removed. If "*" were listed, "12*" and "1 2*" give true (digits
        /// and whitespace only), while "*" alone leaves an empty remainder and gives false.
        /// </summary>
        public bool IsNumberWithFootnote(string text) 
        {
            var textFootnote = Settings.PossibleFootNotes.FirstOrDefault(footnote => text.EndsWith(footnote));
            if (textFootnote == null)
                return false; 

            var textNumber = text.Substring(0, text.Length - textFootnote.Length);
            if (textNumber.Length > 0)
                return textNumber.All(c => char.IsDigit(c) || char.IsWhiteSpace(c)); 
                                    
            return false; 
        }

        /// <summary>
        /// Compares the page against the first note of each list; with first pages 10 and 14, pages
        /// 10 to 14 inclusive give true and 9 or 15 give false. Every list must be non-empty, since
        /// First is taken on each.
        /// </summary>
        public bool PageInNotes(int page, Dictionary<int, List<Note>> notes)
        {
            if (notes is null || !notes.Any())
                return false;
            else if (notes.Values.Min(note => note.First().PageNumber) > page)
                return false;
            else if (notes.Values.Max(note => note.First().PageNumber) < page)
                return false;

            return true;
        }

        /// <summary>
        /// Searches every page except the context's own for amounts with exactly the context's
        /// value. Words to the left of each amount on its line (centres within 5) are chained into
        /// a sentence, then compared with the row label with spaces removed; amounts whose edit
        /// distance is non-negative and strictly below MaxCharacterEditInLabelMatchingAllowed are
        /// returned.
        /// </summary>
        public List<IndexValue<decimal>> TryToFindAmountWithMatchingLabel(AmountContext context)
        {
            var foundIndexValues = new List<IndexValue<decimal>>();

            // Returns an empty list when the context, its table, the row or the row label is
            // missing or empty.
            if (String.IsNullOrEmpty(context?.Table?.Rows[context.Cell.Row]?.Label))
                return foundIndexValues;

            var label = context.Table.Rows[context.Cell.Row].Label.Replace(" ", ""); 

            foreach (var amount in amountIndexByPage.SelectMany(pageAmount => pageAmount.ToIndexValues()).Where(amount => amount.Value == context.Amount &&
                                                                                                                 amount.IndexedLocation.PageNumber != context.Location.PageNumber))
            {
                int yCoord = (int)Math.Round(amount.IndexedLocation.ToRectangleF().CalculateCenterY());
                
                List<IndexedLocation> possibleLabel = stringIndexByPage[amount.IndexedLocation.PageNumber].IndexedLocations
                    .Where(loc => ((int)Math.Round(loc.ToRectangleF().CalculateCenterY())).InRangeOf(yCoord, 5) && loc.Left < amount.IndexedLocation.Left).OrderBy(i => i.Left).ToList();

                if (possibleLabel != null && possibleLabel.Any())
                {
                    StringBuilder sentence = new StringBuilder();
                    // Words are sorted by Left and chained while each starts within 5 of the
                    // previous word's right edge; with words spanning 10–40, 42–80 and 200–240 the
                    // first two join and the gap at 200 stops the loop, so only the leftmost run
                    // forms the label.
                    for (int i = 0; i < possibleLabel.Count; ++i)
                    {
                        int location = (int)Math.Round(possibleLabel[i].Left);
                        if (i != 0 && !location.InRangeOf(((int)Math.Round(possibleLabel[i - 1].Right)), 5))
                            break;

                        sentence.Append(possibleLabel[i].Text);
                    }

                    // Spaces are removed on both sides so that word splits made by text extraction
                    // do not add to the distance.
                    int distance = sentence.ToString().Replace(" ", "").LevenshteinDistance(label);
                    if (distance < Settings.JapaneseNoteDetectionSettings.MaxCharacterEditInLabelMatchingAllowed && distance > -1)
                        foundIndexValues.Add(amount);
                }
            }

            return foundIndexValues;
        }

        /// <summary>
        /// Runs the same line-label reconstruction as TryToFindAmountWithMatchingLabel for one
        /// given amount. A missing row label is compared as the empty string, so the distance
        /// equals the sentence length; with a limit of 3, a two-character sentence still counts as
        /// a match.
        /// </summary>
        public bool IsAmountLabelMatching(AmountContext context, IndexValue<decimal> amount)
        {
            var label = context.Table?.Rows[context.Cell.Row]?.Label?.Replace(" ", "") ?? String.Empty; ;

            int yCoord = (int)Math.Round(amount.IndexedLocation.ToRectangleF().CalculateCenterY());
            List<IndexedLocation> possibleLabel = stringIndexByPage[amount.IndexedLocation.PageNumber].IndexedLocations
                .Where(loc => ((int)Math.Round(loc.ToRectangleF().CalculateCenterY())).InRangeOf(yCoord, 5) && loc.Left < amount.IndexedLocation.Left).OrderBy(i => i.Left).ToList();

            if (possibleLabel != null && possibleLabel.Any())
            {
                StringBuilder sentence = new StringBuilder();
                for (int i = 0; i < possibleLabel.Count; ++i)
                {
                    int location = (int)Math.Round(possibleLabel[i].Left);
                    if (i != 0 && !location.InRangeOf(((int)Math.Round(possibleLabel[i - 1].Right)), 5))
                        break;

                    sentence.Append(possibleLabel[i].Text);
                }

                int distance = sentence.ToString().Replace(" ", "").LevenshteinDistance(label);
                if (distance < Settings.JapaneseNoteDetectionSettings.MaxCharacterEditInLabelMatchingAllowed && distance > -1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Enrichment must run first because FindNoteSections reads TablesWithNotes through
        /// FindTableLabelsOnPages. The two-column centre lines are computed once and shared by both
        /// note searches and by the amount assignment.
        /// </summary>
        private void DetectNotes()
        {
            EnrichNodesWithNoteNumbers();

            Dictionary<int, float> twoColumnLayoutPages = DetermineTwoColumnLayouts(stringIndexByPage);

            // Page 0 is never searched: DetermineTwoColumnLayouts stores no entry for it, and
            // FindPossibleNotes reads that dictionary for every page it scans.
            ConsolidatedNotes = FindNoteSections(twoColumnLayoutPages, 1);
            if (ConsolidatedNotes?.Any() == true)
                CompanyNotes = FindNoteSections(twoColumnLayoutPages, FindConsolidatedNotesStartPage());

            AddAmountsForNotes(ConsolidatedNotes, twoColumnLayoutPages);
            AddAmountsForNotes(CompanyNotes, twoColumnLayoutPages);

            DetectedNotes = new DetectedNotes(ConsolidatedNotes, CompanyNotes, TablesWithNotes);
        }

        /// <summary>
        /// Page dimensions come from the document of the first index entry. Page 0 is skipped, and
        /// the boolean result of PageHasTwoColumnLayout is ignored, so callers use only the centre
        /// line, treating -1 as no split. Duplicate page numbers would make Add throw.
        /// </summary>
        private Dictionary<int, float> DetermineTwoColumnLayouts(IndexForPage<string>[] stringIndexByPage)
        {
            var dims = stringIndexByPage[0].Document.GetWidthHeightByPage();
            var twoColumnLayoutPages = new Dictionary<int, float>();
            foreach (var p in stringIndexByPage)
                if (p.PageNumber != 0)
                {
                    p.PageHasTwoColumnLayout(dims[p.PageNumber].Item1, dims[p.PageNumber].Item2, out var centerLine);
                    twoColumnLayoutPages.Add(p.PageNumber, centerLine);
                }

            return twoColumnLayoutPages;
        }

        /// <summary>
        /// Notes from all number groups are flattened and sorted by page, then number, so each
        /// note's successor in this order bounds its text. Amounts on the note's page range are
        /// kept when they follow the note's marker and precede the next note's marker, both judged
        /// by LocationOnLineBeforeOtherLocation with that page's centre line. The last note has no
        /// successor, so only the first condition applies.
        /// </summary>
        protected void AddAmountsForNotes(Dictionary<int, List<Note>> notes, Dictionary<int, float> twoColumnLayoutPages)
        {
            if (notes is null || !notes.Any())
                return;

            var sortedNotes = notes.Values.SelectMany(n => n).OrderBy(n => n.PageNumber).ThenBy(n => n.Number).ToList();
            for (int i = 0; i < sortedNotes.Count; i++)
            {
                var note = sortedNotes[i];
                if (note.TableLabelLocation is not null)
                {
                    // With note 3 on page 20 and the next sorted note on page 22, pages 20 to 22
                    // inclusive are scanned.
                    var (startPage, endPage) = GetNotePages(sortedNotes, note);
                    var currentAmountsInNote = new List<IndexValue<decimal>>();
                    for (int j = startPage; j <= endPage; j++)
                    {
                        // Stops when the range runs past the amount index, which happens for the
                        // last note when LastNoteMaxPages reaches beyond the document.
                        if (amountIndexByPage.Length <= j) break;
                        // Pages without a layout entry (page 0) get -1, which means no column
                        // split.
                        var centerLine = twoColumnLayoutPages.ContainsKey(j) ? twoColumnLayoutPages[j] : -1;
                        var amounts = amountIndexByPage[j].ToIndexValues();

                        if (i == sortedNotes.Count - 1)
                            currentAmountsInNote.AddRange(amounts.Where(iv => note.AmountIndexValue.LocationOnLineBeforeOtherLocation(iv, centerLine)));
                        else
                            currentAmountsInNote.AddRange(amounts.Where(iv => note.AmountIndexValue.LocationOnLineBeforeOtherLocation(iv, centerLine) && iv.LocationOnLineBeforeOtherLocation(sortedNotes[i + 1].AmountIndexValue, centerLine)));
                    }
                    note.AmountsInNote = currentAmountsInNote;
                }
            }
        }

        /// <summary>
        /// On each page, single-column tables whose column passes FindNotesColumn are candidate
        /// note tables. Every table is first checked for notes rows, and FindNotesRow applies note
        /// numbers as a side effect. A table with no notes row is instead paired with an adjacent
        /// note table when one is found. Either way the table is added to TablesWithNotes.
        /// </summary>
        private void EnrichNodesWithNoteNumbers()
        {
            contextGraph.TablesByPage.ToList().ForEach(kvp =>
            {
                // This query is deferred, so it is evaluated again each time
                // TryMatchWithSingleNotesColumn enumerates it.
                var tablesWithNotesColumn = kvp.Value.Where(table => table.Columns.Count == 1 && FindNotesColumn(table) != null);
                foreach (var table in kvp.Value)
                {
                    if (FindNotesRow(table)?.Count < 1)
                    {
                        var notesTable = TryMatchWithSingleNotesColumn(table, kvp.Value, tablesWithNotesColumn);
                        if (notesTable != null)
                        {
                            ApplyNotesToOtherTableContext(notesTable.Columns.First(), table);
                            TablesWithNotes.Add(table);
                        }
                    }
                    else
                        TablesWithNotes.Add(table);                               
                }
            });
        }

        /// <summary>
        /// Returns the first note table whose union rectangle with the given table intersects no
        /// other table on the page, apart from the table itself and all note tables, so nothing may
        /// lie between the two. Returns null when there are no candidates or none qualifies.
        /// </summary>
        private Table TryMatchWithSingleNotesColumn(Table table, IEnumerable<Table> allTablesOnPage, IEnumerable<Table> noteTables)
        {
            if (noteTables.Any())
            {
                var tableBounds = table.GetDataBounds();
                foreach (var noteTable in noteTables)
                {
                    var union = RectangleF.Union(tableBounds, noteTable.GetDataBounds());
                    if (!allTablesOnPage.Without(table).Without(noteTables).Any(t => t.GetDataBounds().IntersectsWith(union)))
                        return noteTable;
                }
            }

            return null;
        }

        /// <summary>
        /// Each marker writes its right edge into rowSums at its position i and appends its number
        /// to rowValues. AddNoteContextToCell later maps the closest position back into rowValues
        /// by index, so every row amount cell can take the number of the marker just to its left.
        /// </summary>
        private void ApplyNotesFromRow(Table table, RowOrColumn row, List<IndexedLocation> stringIndexes)
        {
            int[] rowSums = new int[stringIndexes.Count];
            List<int[]> rowValues = new List<int[]>();
            int i = 0;
            foreach (var stringIndex in stringIndexes)
            {
                // A marker whose digits were also indexed as an amount (overlap of at least 0.9)
                // is handled through that amount location, so the existing amount node is reused
                // or flagged instead of creating a context on the string location.
                var amountIndex = amountIndexByPage[stringIndex.PageNumber].IndexedLocations.Where(l => l.OverlapsIndexedLocation(stringIndex, 0.9f)).ToList();
                if (amountIndex.Any())
                {
                    foreach (var amountI in amountIndex)
                        GetAndSetContextBasedOnAmountIndex(table, row, rowSums, rowValues, i, stringIndex, amountI);
                    
                    ++i;
                    continue;
                }

                GetAndSetContextBasedOnStringIndex(table, row, rowSums, rowValues, i, stringIndex);
                ++i;
            }

            foreach (var rowCell in row.GetCells<AmountCell>())
                AddNoteContextToCell(rowCell, rowSums, rowValues);
        }

        /// <summary>
        /// Stores the amount's right edge as the marker position and the number parsed from the
        /// string as its value. If the amount location has no context yet, a context flagged as a
        /// note is created for a matching or new cell; otherwise the existing node is only flagged
        /// as a note.
        /// </summary>
        private void GetAndSetContextBasedOnAmountIndex(Table table, RowOrColumn row, int[] noteLocations, List<int[]> noteValues, int i, IndexedLocation stringIndex, IndexedLocation amountIndex)
        {
            int startXCoord = (int)Math.Round(amountIndex.ToRectangleF().Right);
            noteLocations[i] = startXCoord;

            // The first digit run of the marker text gives the number, and 0 when none is found; a
            // digit run above int.MaxValue makes the int cast below throw an OverflowException.
            var decimalValue = GetDecimalValueFromStringIndex(stringIndex);            
            noteValues.Add(new int[] { (int)decimalValue });

            if (contextGraph.GetContext(amountIndex) is null)
            {
                AmountCell amountCell = GetAmountCell(table, row, amountIndex, decimalValue);
                AddContext(amountCell, amountIndex, decimalValue);

                return;
            }

            if (contextGraph.Nodes.ContainsKey(amountIndex))
                contextGraph.Nodes[amountIndex].IsNote = true;
        }

        /// <summary>
        /// Same as the amount-index variant, but the string location itself serves as both the
        /// position source and the graph key.
        /// </summary>
        private void GetAndSetContextBasedOnStringIndex(Table table, RowOrColumn row, int[] noteLocations, List<int[]> noteValues, int i, IndexedLocation stringIndex)
        {
            int startXCoord = (int)Math.Round(stringIndex.ToRectangleF().Right);
            noteLocations[i] = startXCoord; 

            var decimalValue = GetDecimalValueFromStringIndex(stringIndex);
            noteValues.Add(new int[] { (int)decimalValue });

            if (contextGraph.GetContext(stringIndex) is null)
            {
                AmountCell amountCell = GetAmountCell(table, row, stringIndex, decimalValue);
                AddContext(amountCell, stringIndex, decimalValue);

                return;
            }

            if (contextGraph.Nodes.ContainsKey(stringIndex))
                contextGraph.Nodes[stringIndex].IsNote = true;
        }

        /// <summary>
        /// Picks the marker X nearest the cell's right edge and applies it only when it lies within
        /// 80 and strictly left of that edge. With markers at 120 and 300 and a cell edge at 180,
        /// the distances are 60 and 120, so 120 is chosen and applied. On a tie the later marker
        /// wins, because the comparison is strict. The array is non-empty because FindNotesRow only
        /// passes markers it found.
        /// </summary>
        private void AddNoteContextToCell(AmountCell rowCell, int[] noteLocations, List<int[]> noteValues)
        {
            int rightAmountxCoord = (int)Math.Round(rowCell.ToRectangleF().Right);
            int closestNote = noteLocations.Aggregate((a, b) => Math.Abs(a - rightAmountxCoord) < Math.Abs(b - rightAmountxCoord) ? a : b);
            if (closestNote.InRangeOf(rightAmountxCoord, 80) && rightAmountxCoord > closestNote)
            {
                // FindIndex returns the first position holding that X, so two markers ending at
                // the same X both map to the first one's numbers.
                int index = Array.FindIndex(noteLocations, r => r == closestNote);
                contextGraph.GetContext(rowCell).Notes = noteValues[index];
            }           
        }

        /// <summary>
        /// Reuses the first amount cell in the row that overlaps the row vertically by at least
        /// 0.9, but only if its value equals the note number. Otherwise a new cell is built on the
        /// marker location; it carries the row index but is not inserted into the row or the table
        /// here.
        /// </summary>
        private AmountCell GetAmountCell(Table table, RowOrColumn row, IndexedLocation index, decimal value)
        {
            var rowBounds = row.GetRectangle();

            var amountCell = row.GetCells<AmountCell>().FirstOrDefault(cell => NumberUtils.CoordsOverlap(cell.Rectangle.Top, cell.Rectangle.Bottom, rowBounds.Top, rowBounds.Bottom, 0.9f) == true);
            if (amountCell != null && amountCell.Value == value)
                return amountCell;

            return new AmountCell
            {
                Table = table,
                Data = new IndexValue<decimal>
                {
                    IndexedLocation = index,
                    Rectangle = index.ToRectangleF(),
                    Value = value
                },
                PageNumber = index.PageNumber,
                Rectangle = index.ToRectangleF(),
                Row = row.Index
            };
        }

        /// <summary>
        /// Replaces or adds the context in both graph maps, keeping cell-to-context and
        /// location-to-context consistent, then flags the node as a note. A null cell or location
        /// leaves the graph untouched.
        /// </summary>
        private void AddContext(AmountCell amountCell, IndexedLocation index, decimal value)
        {
            if (amountCell is null || index is null)
                return;

            AmountContext amountContext = new AmountContext(amountCell, value, index, null, null);

            if (contextGraph.CellsToContext.ContainsKey(amountCell))
                contextGraph.CellsToContext[amountCell] = amountContext;
            else
                contextGraph.CellsToContext.Add(amountCell, amountContext);

            if (contextGraph.Nodes.ContainsKey(index))
                contextGraph.Nodes[index] = amountContext;
            else
                contextGraph.Nodes.Add(index, amountContext);

            contextGraph.Nodes[index].IsNote = true;
        }        

        /// <summary>
        /// For each row of the target table, the first notes-column cell overlapping the row
        /// vertically by at least 0.9 supplies that row's note numbers; rows without such a cell
        /// keep their contexts unchanged.
        /// </summary>
        private void ApplyNotesToOtherTableContext(RowOrColumn notesColumn, Table table)
        {
            var columnCells = notesColumn.GetCells<AmountCell>();

            foreach (var row in table.Rows)
            {
                var rowBounds = row.GetRectangle();
                var amountCell = columnCells.FirstOrDefault(cell => NumberUtils.CoordsOverlap(cell.Rectangle.Top, cell.Rectangle.Bottom, rowBounds.Top, rowBounds.Bottom, 0.9f) == true);
                if (amountCell != null)
                    SetNoteToRow(row, amountCell, differentTable: true);
            }
        }

        /// <summary>
        /// Assigns the parsed numbers to every amount cell in the row. Within the same table, cells
        /// in the notes cell's own column are excluded. The notes cell's context is then flagged so
        /// it is not treated as an ordinary amount.
        /// </summary>
        private void SetNoteToRow(RowOrColumn row, AmountCell notesCell, bool differentTable = false)
        {
            var noteNumber = ParseNoteNumbers(notesCell.Value);
            foreach (var rowCell in row.GetCells<AmountCell>().Where(rowCell => differentTable || rowCell.Column != notesCell.Column))
                contextGraph.GetContext(rowCell).Notes = noteNumber;

            contextGraph.GetContext(notesCell).IsNote = true;
        }

        /// <summary>
        /// Whole values in int range become one number. Other values are formatted with two
        /// decimals and split at the point: 3.12 gives [3, 12], 3.1 gives [3, 10], 3.125 rounds to
        /// "3.13" giving [3, 13], and -3.5 gives [3, 50] because each part is made absolute. A
        /// whole value beyond int range formats to a part that int.TryParse rejects, so the result
        /// is empty.
        /// </summary>
        private int[] ParseNoteNumbers(decimal value)
        {
            try
            {
                if (value % 1 == 0 && value <= int.MaxValue && value >= int.MinValue)
                    return new int[] { (int)value };

                var listOfNumbers = new List<int>();
                foreach (var s in value.ToString("0.00", CultureInfo.InvariantCulture).Split('.'))
                {
                    if (int.TryParse(s, out var number))
                        listOfNumbers.Add(Math.Abs(number));
                    else
                        return Array.Empty<int>();
                }

                return listOfNumbers.ToArray();
            }
            catch (Exception e)
            {
                CoreGlobals.Logger.Error("JapaneseNoteDetector ParseNoteNumbers", e); 

                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Candidate notes are matched against table-label headings sorted by page. Headers are
        /// tried in that order, and a note keeps the first label it receives. Given header A on
        /// page 10 at Y 100 and header B on page 15 at Y 50, a note on page 12 gets A, one on page
        /// 15 at Y 300 gets B, and one on page 10 at Y 80 gets B, the header after A. Notes left
        /// without a label are dropped, and the rest are grouped by number.
        /// </summary>
        private Dictionary<int, List<Note>> FindNoteSections(Dictionary<int, float> twoColumnLayoutPages, int fromPage)
        {
            var possibleNotes = FindPossibleNotes(twoColumnLayoutPages, fromPage);
            if (possibleNotes.Any())
            {
                var locationOfHeaders = FindTableLabelsOnPages().OrderBy(l => l.Value.PageNumber).ToList();
                for (int j = 0; j < locationOfHeaders.Count; j++)
                    foreach (var possibleNote in possibleNotes)
                    {
                        if (string.IsNullOrEmpty(possibleNote.TableLabel))
                        {
                            var tableHeaderLocation = locationOfHeaders.ElementAt(j).Value.PageNumber;
                            var headerLocation = locationOfHeaders.ElementAt(j).Value.ToRectangleF().CalculateCenterY();

                            if (possibleNote.PageNumber == tableHeaderLocation &&
                                possibleNote.Label.FirstOrDefault()?.IndexedLocation.ToRectangleF().CalculateCenterY() < headerLocation &&
                                j != locationOfHeaders.Count - 1)
                            {
                                possibleNote.TableLabel = locationOfHeaders.ElementAt(j + 1).Key;
                                possibleNote.TableLabelLocation = locationOfHeaders.ElementAt(j + 1).Value;
                                continue;
                            }

                            if (possibleNote.PageNumber == tableHeaderLocation &&
                                possibleNote.Label.FirstOrDefault()?.IndexedLocation.ToRectangleF().CalculateCenterY() > headerLocation)
                            {
                                possibleNote.TableLabel = locationOfHeaders.ElementAt(j).Key;
                                possibleNote.TableLabelLocation = locationOfHeaders.ElementAt(j).Value;
                                continue;
                            }

                            if (j != locationOfHeaders.Count - 1 && possibleNote.PageNumber > tableHeaderLocation)
                            {
                                if (possibleNote.PageNumber < locationOfHeaders.ElementAt(j + 1).Value.PageNumber)
                                {
                                    possibleNote.TableLabel = locationOfHeaders.ElementAt(j).Key;
                                    possibleNote.TableLabelLocation = locationOfHeaders.ElementAt(j).Value;
                                    continue;
                                }
                            }

                            // The last header takes any still-unlabelled note on its page or
                            // later, so notes below it are never left out.
                            if (j == locationOfHeaders.Count - 1 && possibleNote.PageNumber >= tableHeaderLocation)
                            {
                                possibleNote.TableLabel = locationOfHeaders.ElementAt(j).Key;
                                possibleNote.TableLabelLocation = locationOfHeaders.ElementAt(j).Value;
                                continue;
                            }
                        }
                    }

                possibleNotes = possibleNotes.Where(i => !string.IsNullOrEmpty(i.TableLabel)).ToList();
                return possibleNotes.GroupBy(note => note.Number).ToDictionary(note => note.Key, note => note.ToList());
            }

            return new Dictionary<int, List<Note>>();
        }

        /// <summary>
        /// Every string on pages from fromPage onward that passes IsNoteNumber is checked against
        /// the text on its line, limited to the same column half. Each accepted string becomes a
        /// Note whose number is the first digit run in its text.
        /// </summary>
        private List<Note> FindPossibleNotes(Dictionary<int, float> twoColumnLayoutPages, int fromPage)
        {
            List<Note> notes = new List<Note>();
            foreach (var page in stringIndexByPage)
            {
                if (page.Count != 0 && page.PageNumber >= fromPage)
                {
                    for (int i = 0; i < page.Count; i++)
                    {
                        var noteIndex = page.GetIndexValue(i);
                        if (IsNoteNumber(noteIndex.IndexedLocation.Text))
                        {
                            var indexValuesOnLine = stringIndexByPage[page.PageNumber].GetIndexesOnLineTwoColumnLayout(noteIndex.Rectangle, twoColumnLayoutPages[page.PageNumber]);
                            if (IsPossibleNote(page.GetIndexValue(i), amountIndexByPage[page.PageNumber], indexValuesOnLine, twoColumnLayoutPages[page.PageNumber]))
                            {
                                var intValue = GetIntValueFromStringIndex(page.GetIndexValue(i).Value);
                                var note = GetNote(noteIndex, intValue);
                                notes.Add(note);
                            }
                        }
                    }
                }
            }

            return notes;
        }

        /// <summary>
        /// Because each labelled table is itself in TablesWithNotes, its own page is always
        /// skipped, so a heading is looked for only on later pages without note-bearing tables. The
        /// first line within MaxCharacterEditAllowed edits of the label is recorded. Labels are
        /// keys, so tables sharing a label share the first location found.
        /// </summary>
        private Dictionary<string, IndexedLocation> FindTableLabelsOnPages()
        {
            Dictionary<string, IndexedLocation> locations = new Dictionary<string, IndexedLocation>();
            
            FindAndSetTableLabels();
           
            foreach (var label in TableLabels)
            {
                foreach (var page in stringIndexByPage)
                {
                    if (page.Count != 0 && page.PageNumber >= label.Key.PageNumber && !TablesWithNotes.Any(t => t.PageNumber == page.PageNumber))
                    {
                        var dividedLine = page.GroupIndexedLocationsByLinesWithOffset().ToList();
                        foreach (var line in dividedLine)
                        {
                            var lineValue = line.Value.OrderBy(l => l.Left).ToList();
                            int distance = BuildSentence(lineValue).LevenshteinDistance(label.Value);
                            if (distance < Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > -1)
                            {
                                if (!locations.ContainsKey(label.Value))
                                {
                                    // The break ends only this page's line scan; later pages are
                                    // still scanned, but ContainsKey stops them from replacing the
                                    // recorded location.
                                    locations.Add(label.Value, line.Value.First());
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return locations;
        }

        /// <summary>
        /// A caption line is one containing any identifier's Start text. The table's own page is
        /// tried first; otherwise pages are walked backwards from the previous one, checking each
        /// before the bound test, so page 0 is the last examined. Tables with no caption line get
        /// no label.
        /// </summary>
        private void FindAndSetTableLabels()
        {
            TableLabels.Clear();
          
            foreach (Table table in TablesWithNotes)
            {
                var labelPage = stringIndexByPage[table.PageNumber].GroupIndexedLocationsByLinesWithOffset().Where(group => group.Value.Any(i => Settings.JapaneseNoteDetectionSettings.TableLabelIdentifier.Any() 
                                                                                                                && Settings.JapaneseNoteDetectionSettings.TableLabelIdentifier.Any(s => i.Text.Contains(s.Start)))).ToList();
                if (labelPage.Any())
                    TableLabels.Add(table, ExtractTableLabel(labelPage));
                else
                {
                    var found = false;
                    int possibleTableCaptionPage = table.PageNumber - 1;
                    while (!found)
                    {
                        var pageLines = stringIndexByPage[possibleTableCaptionPage].GroupIndexedLocationsByLinesWithOffset().Where(group => group.Value.Any(i => Settings.JapaneseNoteDetectionSettings.TableLabelIdentifier.Any()
                                                                                                                && Settings.JapaneseNoteDetectionSettings.TableLabelIdentifier.Any(s => i.Text.Contains(s.Start)))).ToList();
                        if (pageLines.Any())
                        {
                            TableLabels.Add(table, ExtractTableLabel(pageLines));
                            found = true;
                        }
                        else
                        {
                            if (possibleTableCaptionPage < 1)
                                break;

                            --possibleTableCaptionPage;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lines here are grouped by exact centre Y rather than with an offset, so only words
        /// sharing the same centre form a line. The first page with a line close to
        /// ConsolidatedNotesHeader is returned, and 1 when none is found.
        /// </summary>
        private int FindConsolidatedNotesStartPage()
        {
            foreach (var indexPage in stringIndexByPage)
            {
                if (indexPage.Count != 0)
                {
                    var divided = indexPage.IndexedLocations.GroupBy(l => l.ToRectangleF().CalculateCenterY()).ToList();
                    foreach (var document in divided)
                    {
                        int distance = BuildSentence(document.OrderBy(l => l.Left).ToList()).LevenshteinDistance(Settings.JapaneseNoteDetectionSettings.ConsolidatedNotesHeader);
                        if (distance < Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > -1)
                            return indexPage.PageNumber;
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Takes the line group with the largest key, joins its words left to right and extracts
        /// the text between the first identifier whose Start and End both occur. With Start "&lt;"
        /// and End "&gt;", "x&lt;Sales&gt;y" yields "Sales" and the result is "(Sales" plus the
        /// postfix plus ")". Start and End are inserted into the pattern unescaped, and with no
        /// match the label part is empty.
        /// </summary>
        private string ExtractTableLabel(List<KeyValuePair<int, List<IndexedLocation>>> possibleTableLabelStringIndexes)
        {
            StringBuilder completeString = new StringBuilder();
            var group = possibleTableLabelStringIndexes.OrderByDescending(g => g.Key).First();
            foreach (var location in group.Value.OrderBy(i => i.Left).ToList())
                completeString.Append(location.Text);

            string searchLabel = string.Empty;
            foreach (var sign in Settings.JapaneseNoteDetectionSettings.TableLabelIdentifier)
            {
                string pattern = $@"(?<={sign.Start})(.*?)(?={sign.End})";
                searchLabel = Regex.Match(completeString.ToString(), pattern, RegexOptions.CultureInvariant).Value;
                if (!string.IsNullOrEmpty(searchLabel))
                    break;
            }

            return $"({searchLabel}{Settings.JapaneseNoteDetectionSettings.NoteSectionHeaderPostfix})";
        }

        /// <summary>
        /// Rejects a marker when more than one other amount shares its line, where a two-column
        /// page counts only the marker's own half. It also rejects a line with fewer than two text
        /// items or none to the marker's right, so a marker must head a titled line rather than sit
        /// in a table row.
        /// </summary>
        private bool IsPossibleNote(IndexValue<string> possibleNote, IndexForPage<decimal> amountIndexForPage, List<IndexValue<string>> textOnLine, double centerLine)
        {
            // The amount sharing the marker's own rectangle is removed first, so a numeric marker
            // does not count against itself.
            var indexes = amountIndexForPage.GetIndexesOnLine(possibleNote.Rectangle).Without(v => v.Rectangle, possibleNote.Rectangle).ToList();
            if (centerLine != -1)
                indexes = possibleNote.Rectangle.Right < centerLine ? indexes.Where(iv => iv.Rectangle.Right < centerLine).ToList() : indexes.Where(iv => iv.Rectangle.Left > centerLine).ToList();

            if (indexes.Count > 1)
                return false;

            if (textOnLine.Count < 2)
                return false;

            if (!textOnLine.Any(rect => rect.Rectangle.Left > possibleNote.Rectangle.Left))
                return false;

            return true;
        }

        /// <summary>
        /// The text must contain a note translation and its first digit run must be positive; if
        /// "Note" were a translation, "Note 3" passes while "Note 0" and "Note" fail. NFKC
        /// normalization turns full-width digits into ASCII before the digit search.
        /// </summary>
        private bool IsNoteNumber(string indexStringValue)
        {
            if (String.IsNullOrEmpty(indexStringValue))
                return false;

            foreach (var note in Settings.NoteTranslations)
            {
                if (indexStringValue.Contains(note))
                {
                    Match match = Regex.Match(indexStringValue.Normalize(NormalizationForm.FormKC), @"\d+");
                    int.TryParse(match.Value, out int intValue);

                    if (intValue > 0)
                        return true;
                }
            }
            return false;
        }
        
        private decimal GetDecimalValueFromStringIndex(IndexedLocation index)
        {
            Match match = Regex.Match(index.Text?.Normalize(NormalizationForm.FormKC), @"\d+");
            decimal.TryParse(match.Value, out decimal decimalValue);

            return decimalValue;
        }

        private int GetIntValueFromStringIndex(string text)
        {
            Match match = Regex.Match(text?.Normalize(NormalizationForm.FormKC), @"\d+");
            int.TryParse(match.Value, out int intValue);

            return intValue;
        }

        /// <summary>
        /// The amount index value reuses the marker's location and rectangle with the note number
        /// as value, so AddAmountsForNotes can compare positions against amounts directly.
        /// </summary>
        private Note GetNote(IndexValue<string> indexValue, int value)
        {
            return new Note()
            {
                Label = new List<IndexValue<string>>() { indexValue },
                PageNumber = indexValue.IndexedLocation.PageNumber,
                Number = value,
                AmountIndexValue = new IndexValue<decimal>
                {
                    IndexedLocation = indexValue.IndexedLocation,
                    Value = value,
                    Rectangle = indexValue.Rectangle
                }
            };
        }

        /// <summary>
        /// The end page is the next sorted note's page, inclusive, or for the last note its own
        /// page plus LastNoteMaxPages; a last note on page 30 with LastNoteMaxPages 3 covers pages
        /// 30 to 33.
        /// </summary>
        private (int, int) GetNotePages(List<Note> notes, Note note)
        {
            var startPage = note.PageNumber;
            var index = notes.IndexOf(note);
            var endPage = notes.ElementAtOrDefault(index + 1) != null ? notes[index + 1].PageNumber : notes[index].PageNumber + Settings.LastNoteMaxPages;

            return (startPage, endPage);
        }

        private string BuildSentence(List<IndexedLocation> indexedLocations)
        {
            StringBuilder completeString = new StringBuilder();
            foreach (var index in indexedLocations.OrderBy(i => i.Left).ToList())
                completeString.Append(index.Text);

            return completeString.ToString();
        }

        /// <summary>
        /// ["a", "b"] becomes ".*(a|b).*"; an empty array gives ".*().*", which matches every
        /// label.
        /// </summary>
        protected static string BuildOptionsRegex(string[] options)
        {
            var regexOptions = new StringBuilder();
            regexOptions.Append(".*(");
            for (int i = 0; i < options.Length; i++)
                regexOptions.Append((i == 0 ? "" : "|") + options[i]);
            regexOptions.Append(").*");

            return regexOptions.ToString();
        }

        /// <summary>
        /// Collects label candidates from every section and returns the location with the smallest
        /// edit distance, with ties going to the earliest candidate because OrderBy is stable;
        /// returns null when no section yields a candidate. The context label has its spaces
        /// removed, while the proximity sentences are built without separators.
        /// </summary>
        public IndexedLocation FindLabelInNoteSections(List<Note> noteSections, AmountContext context)
        {
            var label = context.Label?.Replace(" ", "");
            if (noteSections.Any())
            {
                List<(IndexedLocation, int)> closestLabelPerSection = new List<(IndexedLocation, int)>();
                foreach (var section in noteSections)
                    closestLabelPerSection.AddRange(GetClosestWordsPerSection(section, label));

                if (closestLabelPerSection.Any())
                    return closestLabelPerSection.OrderBy(f => f.Item2).FirstOrDefault().Item1;
            }

            return null;
        }

        /// <summary>
        /// Per page, the section's vertical span runs from the highest amount top to the lowest
        /// amount bottom. A span with a zero start or end is skipped, which also covers the
        /// empty-list result of IdentifySectionStartAndEnd.
        /// </summary>
        private List<(IndexedLocation, int)> GetClosestWordsPerSection(Note noteSection, string amountContextLabel)
        {
            List<(IndexedLocation, int)> confidencePerAmount = new List<(IndexedLocation, int)>();

            if (noteSection.AmountsInNote.Any())
            {
                var sectionAmountsPerPage = noteSection.AmountsInNote.GroupBy(amount => amount.IndexedLocation.PageNumber).ToDictionary(g => g.Key, g => g.ToList());
                foreach (var p in sectionAmountsPerPage)
                {
                    var (sectionStart, sectionEnd) = IdentifySectionStartAndEnd(p.Value);

                    if (sectionStart != 0 && sectionEnd != 0)
                    {
                        var sentencesPerPage = GetSentencesPerPage(p.Key);
                        confidencePerAmount.AddRange(GetClosestWordsPerPage(sentencesPerPage, amountContextLabel, sectionStart, sectionEnd));
                    }
                }
            }

            return confidencePerAmount;
        }

        /// <summary>
        /// For each sentence, uses the first of its starting locations whose top lies within the
        /// section span, and keeps it when the sentence is within MaxCharacterEditAllowed edits of
        /// the label.
        /// </summary>
        private List<(IndexedLocation, int)> GetClosestWordsPerPage(Dictionary<string, List<IndexedLocation>> sentences, string amountContextLabel, float sectionStart, float sectionEnd)
        {
            List<(IndexedLocation, int)> wordAndDistance = new List<(IndexedLocation, int)>();

            if (sentences.Any())
            {
                foreach (var sentence in sentences)
                {
                    int distance = sentence.Key.LevenshteinDistance(amountContextLabel);
                    var location = sentence.Value.FirstOrDefault(v => v.Top >= sectionStart && v.Top <= sectionEnd);

                    if (distance < Settings.JapaneseNoteDetectionSettings.MaxCharacterEditAllowed && distance > -1 && location != null)
                        wordAndDistance.Add((location, distance));
                }
            }

            return wordAndDistance;
        }

        private (float, float) IdentifySectionStartAndEnd(List<IndexValue<decimal>> amounts)
        {
            return amounts.Any() ? (amounts.Min(a => a.IndexedLocation.Top), amounts.Max(a => a.IndexedLocation.Bottom)) : (0, 0);
        }

        /// <summary>
        /// The page must exist by PageNumber and is then read at that array position. Sentences
        /// with identical text on different lines share one key, and all their starting locations
        /// are collected in its list.
        /// </summary>
        public Dictionary<string, List<IndexedLocation>> GetSentencesPerPage(int pageNumber)
        {
            Dictionary<string, List<IndexedLocation>> sentenceIndex = new Dictionary<string, List<IndexedLocation>>();

            if (stringIndexByPage.Any(page => page.PageNumber == pageNumber))
            {
                var indexPage = stringIndexByPage[pageNumber];
                if (indexPage.Count == 0)
                    return sentenceIndex;

                var divided = indexPage.GroupIndexedLocationsByLinesWithOffset().ToList();
                foreach (var document in divided)
                {
                    var sentenceAndLocation = BuildSentenceBasedOnProximity(document.Value.OrderBy(l => l.Left).ToList());
                    if (sentenceAndLocation.Any())
                    {
                        foreach (var indexToString in sentenceAndLocation)
                        {
                            if (indexToString.Key != null && indexToString.Value != null)
                            {
                                if (!sentenceIndex.ContainsKey(indexToString.Value))
                                    sentenceIndex.Add(indexToString.Value, new List<IndexedLocation>() { indexToString.Key });
                                else
                                    sentenceIndex[indexToString.Value].Add(indexToString.Key);
                            }
                        }
                    }
                }
            }

            return sentenceIndex;
        }

        /// <summary>
        /// Words are joined into a sentence while each starts within half the average word width of
        /// the previous word's right edge; widths 40, 60 and 50 give a limit of 25. A wider gap
        /// emits the collected words keyed by their first location and starts a new sentence at the
        /// current word. The list must be non-empty, since Average throws on an empty sequence.
        /// </summary>
        private Dictionary<IndexedLocation, string> BuildSentenceBasedOnProximity(List<IndexedLocation> indexedLocations)
        {
            Dictionary<IndexedLocation, string> indexValueToString = new Dictionary<IndexedLocation, string>();
            var maxSpace = indexedLocations.Average(i => i.ToRectangleF().Width) / 2;
            List<IndexedLocation> sentenceIndex = new List<IndexedLocation>();

            for (int i = 0; i < indexedLocations.Count; i++)
            {
                var addToIndex = false;
                var currentStringIndex = indexedLocations[i];
                // Despite its name this holds the previous word's index, and it is negative only
                // for the first word.
                var nextI = i - 1;

                if (nextI >= 0 == false || Math.Abs(currentStringIndex.Left - indexedLocations[nextI].Right) <= maxSpace)
                    sentenceIndex.Add(indexedLocations[i]);
                else
                    addToIndex = true;

                if (i == indexedLocations.Count - 1)
                    addToIndex = true;

                if (addToIndex && sentenceIndex.Any())
                {
                    indexValueToString.Add(sentenceIndex.FirstOrDefault(), String.Concat(sentenceIndex.Select(word => word.Text)));
                    sentenceIndex.Clear();

                    // After a flush on the last word, a separated last word is emitted as its own
                    // sentence, because no further iteration would emit it.
                    if (i != indexedLocations.Count - 1)
                        sentenceIndex.Add(indexedLocations[i]);
                    else if (nextI >= 0 && Math.Abs(currentStringIndex.Left - indexedLocations[nextI].Right) > maxSpace)
                        indexValueToString.Add(currentStringIndex, String.Concat(new[] { currentStringIndex.Text }));
                }
            }

            return indexValueToString;
        }       
    }
}
