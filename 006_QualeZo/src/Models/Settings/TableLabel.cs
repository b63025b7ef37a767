/*
 * Holds a Start and End string pair; JapaneseNoteDetectionSettings keeps a list of these.
 */
namespace QualeZo.Models.Settings
{
    public class TableLabel
    {
        public string Start { get; set; }
        public string End { get; set; }
    }
}
