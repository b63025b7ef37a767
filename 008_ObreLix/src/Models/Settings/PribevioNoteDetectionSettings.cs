/*
 * Exposes note-detection tuning values as settable properties. Each is seeded from the matching
 * Default value inherited from the base settings type and carries DataAnnotations constraints
 * checked when the object is validated.
 */
using QualeZo.Models;
using QualeZo.Resources;
using System.ComponentModel.DataAnnotations;

namespace ObreLix.Models.Settings
{
    public class PribevioNoteDetectionSettings : NoteDetectionSettings
    {
        /// <summary>
        /// On arrays, Required rejects only null during validation; it does not look at the
        /// elements or the length.
        /// </summary>
        [Required]
        public string[] PossibleFootNotes { get; set; } = DefaultPossibleFootNotes;

        [Required]
        public string[] NoteTranslations { get; set; } = DefaultNoteTranslations;

        [Required]
        public string[] ForbiddenPrefixes { get; set; } = DefaultForbiddenPrefixes;

        /// <summary>
        /// The only bound in this type that admits zero, so 0, 1 and 2 are the valid values.
        /// </summary>
        [Range(0, 2)]
        public int MaxNoteColumnHeaderWords { get; set; } = DefaultMaxNoteColumnHeaderWords;

        /// <summary>
        /// This and every count below share a lower bound of two, with int.MaxValue as the only
        /// upper limit.
        /// </summary>
        [Range(2, int.MaxValue)]
        public int MinAmountOfNotes { get; set; } = DefaultMinAmountOfNotes;

        [Range(2, int.MaxValue)]
        public int MaxNoteKeyWords { get; set; } = DefaultMaxNoteKeyWords;

        [Range(2, int.MaxValue)]
        public int MaxNoteLabelWords { get; set; } = DefaultMaxNoteLabelWords;

        [Range(2, int.MaxValue)]
        public int MinPagesConsolidatedNotes { get; set; } = DefaultMinPagesConsolidatedNotes;

        [Range(2, int.MaxValue)]
        public int MinPagesCompanyNotes { get; set; } = DefaultMinPagesCompanyNotes;

        [Range(2, int.MaxValue)]
        public int MaxNotesNotFound { get; set; } = DefaultMaxNotesNotFound;

        [Range(2, int.MaxValue)]
        public int MaxAllowedTableColumnSize { get; set; } = DefaultMaxAllowedTableColumnSize;

        [Range(2, int.MaxValue)]
        public int LastNoteMaxPages { get; set; } = DefaultLastNoteMaxPages;
    }
}
