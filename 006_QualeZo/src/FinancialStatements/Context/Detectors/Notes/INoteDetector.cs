/*
 * Declares a note detector. FindNotes takes a context graph, per-page amount and string indexes
 * and detection settings. The detector exposes its detected notes, settings and table labels. It
 * also offers helpers to find a notes column or notes amount cells in a table, test whether a page
 * lies within notes, and match amounts by label. INoteDetectorContext supplies a detector for
 * given settings and per-page string indexes.
 */
using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Indexes;
using QualeZo.Models;
using MessagePack;

namespace QualeZo.FinancialStatements.Context.Detectors.Notes
{
    public interface INoteDetector
    {
        NoteDetectionSettings Settings { get; }
        DetectedNotes DetectedNotes { get; }

        Dictionary<Table, string> TableLabels { get; }

        void FindNotes(IContextGraph contextGraph, IndexForPage<decimal>[] amountIndexByPage, IndexForPage<string>[] stringIndexByPage, NoteDetectionSettings noteDetectionSettings);

        bool IsNumberWithFootnote(string text);

        RowOrColumn FindNotesColumn(Table table);

        List<AmountCell> FindNotesAmountCellOnTableColumn(Table table);

        bool PageInNotes(int page, Dictionary<int, List<Note>> notes);

        List<IndexValue<decimal>> TryToFindAmountWithMatchingLabel(AmountContext context);

        bool IsAmountLabelMatching(AmountContext context, IndexValue<decimal> amount);
    }

    public interface INoteDetectorContext
    {
        INoteDetector GetNoteDetector(NoteDetectionSettings noteDetectionSettings,
            IndexForPage<string>[] stringIndexByPage);
    }
}
