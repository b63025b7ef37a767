using System.Linq;
using QualeZo.Indexes;
using QualeZo.Models;

namespace QualeZo.FinancialStatements.Context.Detectors.Notes
{
    /// <summary>
    /// Picks the note detector for a document: the Japanese one when it is enabled and the
    /// document's text holds Japanese characters, the general one otherwise.
    /// </summary>
    public class NoteDetectorContext : INoteDetectorContext
    {
        public INoteDetector GetNoteDetector(NoteDetectionSettings noteDetectionSettings, IndexForPage<string>[] stringIndexByPage)
        {
            var japaneseSettings = noteDetectionSettings?.JapaneseNoteDetectionSettings;
            bool japanese = japaneseSettings != null && japaneseSettings.IsJapaneseNoteEnabled
                && stringIndexByPage != null
                && stringIndexByPage.Where(page => page != null).SelectMany(page => page.Values).Any(text => japaneseSettings.JapaneseUnicodeCharacters.IsMatch(text));
            return japanese ? new JapaneseNoteDetector() : new NoteDetector();
        }
    }
}
