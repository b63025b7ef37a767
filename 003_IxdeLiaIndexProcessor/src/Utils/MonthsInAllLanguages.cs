using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IxdeLia.Index.Processor.Utils
{
    /// <summary>
    /// Written month names and their usual abbreviations (plain and genitive forms), lower case
    /// and without punctuation, mapped to the month number 1-12. Where two languages spell
    /// different months alike, the culture listed first wins.
    /// </summary>
    internal static class MonthsInAllLanguages
    {
        private static readonly string[] CultureNames =
        {
            "en-US", "en-GB", "nl-NL", "de-DE", "fr-FR", "es-ES", "it-IT", "pt-PT", "da-DK", "sv-SE", "nb-NO",
            "fi-FI", "pl-PL", "cs-CZ", "hu-HU", "ro-RO", "tr-TR", "el-GR", "ru-RU", "uk-UA"
        };

        internal static IDictionary<string, int> MonthMapping { get; } = CreateMonthMapping();

        private static Dictionary<string, int> CreateMonthMapping()
        {
            var mapping = new Dictionary<string, int>();
            foreach (DateTimeFormatInfo format in CultureNames.Select(name => new CultureInfo(name).DateTimeFormat))
            {
                foreach (string[] names in new[] { format.MonthNames, format.MonthGenitiveNames, format.AbbreviatedMonthNames, format.AbbreviatedMonthGenitiveNames })
                {
                    // The thirteenth entry is empty in these Gregorian calendars.
                    for (int month = 0; month < 12; month++)
                    {
                        string key = names[month].RemoveSpecialCharactersAndLowerCase();
                        if (key.Length > 0)
                        {
                            mapping.TryAdd(key, month + 1);
                        }
                    }
                }
            }

            return mapping;
        }
    }
}
