/*
 * Spacing values for the summary layout: indent, section gap, line gap, margin and legend group
 * gap, as integer defaults with no units defined here.
 */
namespace ObreLix.Models.Settings
{
    public class SummaryDrawerSettings
    {
        public int IndentSpace { get; set; } = 10;

        public int SectionSpace { get; set; } = 20;

        public int LineSpace { get; set; } = 2;

        public int Margin { get; set; } = 40;

        public int LegendItemGroupSpace { get; set; } = 3;
    }
}
