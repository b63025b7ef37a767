/*
 * Holds the word lists and numeric thresholds for note detection, each with a static Default
 * counterpart that new instances start from, plus a nested Japanese settings object.
 */
namespace QualeZo.Models
{
    public class NoteDetectionSettings
    {
        /// <summary>
        /// The default footnote markers: the letters a to d, the same letters in parentheses, an
        /// asterisk, and superscript one to three.
        /// </summary>
        public static string[] DefaultPossibleFootNotes { get; } = new string[]
            {
                "a",
                "b",
                "c",
                "d",
                "(a)",
                "(b)",
                "(c)",
                "(d)",
                "*",
                "¹",
                "²",
                "³"
            };
        /// <summary>
        /// Starts as the very same array object as the default, so editing an element in place also
        /// changes the default and every instance still holding it, while assigning a new array
        /// does not. The same holds for NoteTranslations and ForbiddenPrefixes.
        /// </summary>
        public string[] PossibleFootNotes { get; set; } = DefaultPossibleFootNotes;

        /// <summary>
        /// Some entries keep capitals or diacritics, and the Vietnamese term is listed both with
        /// and without its diacritics.
        /// </summary>
        public static string[] DefaultNoteTranslations { get; } = new[] {
                "not", // spanish, italian, portoguese / NOTA
                "note", // french, english
                "noot", // dutch
                "附注", // chinese
                "toelichting", // belgian(fr, nl) / OPTELLING
                "anhang", // german
                "注記", // japanese
                "nota", // swedish, dutch / BETEKENT
                "memoria", // spanish
                "주석", // korean / ANNOTATE, RECORD
                "ايضاح", // arabic / EXPLICATION
                "примечани", // russian (note, notes)
                "באור", // hebrew / ELUCIDATION
                "Σημ",  // greek / ΣΗΜΑ
                "Poznámka", // czech
                "Liitetieto", // finnish
                "noty", // polish
                "ref", // norwegian
                "напомена број", // serbian
                "napomena broj", // croatian
                "※",
                "thuyết minh", // vietnamese
                "thuyet minh", // vietnamese ASCII
                "annexe" // french
            };
        public string[] NoteTranslations { get; set; } = DefaultNoteTranslations;

        public static string[] DefaultForbiddenPrefixes { get; } = new[]
            {
                "item"
            };
    
        public string[] ForbiddenPrefixes { get; set; } = DefaultForbiddenPrefixes;

        /// <summary>
        /// Integer thresholds follow the same pattern: a static getter that returns a constant,
        /// plus an instance property set from it.
        /// </summary>
        public static int DefaultMaxNoteColumnHeaderWords
        {
            get => 2;
        }
        public int MaxNoteColumnHeaderWords { get; set; } = DefaultMaxNoteColumnHeaderWords;

        public static int DefaultMinAmountOfNotes
        {
            get => 4;
        }
        public int MinAmountOfNotes { get; set; } = DefaultMinAmountOfNotes;

        public static int DefaultMaxNoteKeyWords
        {
            get => 3;
        }

        public static int DefaultMaxNoteLabelWords
        {
            get => 13;
        }

        public int MaxNoteKeyWords { get; set; } = DefaultMaxNoteKeyWords;
        public int MaxNoteLabelWords { get; set; } = DefaultMaxNoteLabelWords;

        public static int DefaultMinPagesConsolidatedNotes
        {
            get => 4;
        }
        public int MinPagesConsolidatedNotes { get; set; } = DefaultMinPagesConsolidatedNotes;

        public static int DefaultMinPagesCompanyNotes
        {
            get => 2;
        }
        public int MinPagesCompanyNotes { get; set; } = DefaultMinPagesCompanyNotes;

        public static int DefaultMaxNotesNotFound
        {
            get => 3;
        }
        public int MaxNotesNotFound { get; set; } = DefaultMaxNotesNotFound;

        public static int DefaultMaxAllowedTableColumnSize
        {
            get => 8;
        }
        public int MaxAllowedTableColumnSize { get; set; } = DefaultMaxAllowedTableColumnSize;

        public static int DefaultLastNoteMaxPages
        {
            get => 3;
        }
        public int LastNoteMaxPages { get; set; } = DefaultLastNoteMaxPages;

        /// <summary>
        /// Unlike the arrays, each instance gets its own new Japanese settings object.
        /// </summary>
        public Settings.JapaneseNoteDetectionSettings JapaneseNoteDetectionSettings { get; set; } = new Settings.JapaneseNoteDetectionSettings();
    }
}
