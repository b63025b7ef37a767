/*
 * Exposes read-only DrawableFontSettings for each text role of a drawn summary: title, legend
 * title, legend item description and icon, text, icon and section header.
 */
using ObreLix.Models.Settings;

namespace ObreLix.Interfaces
{
    public interface IDrawableFontService
    {
        DrawableFontSettings SummaryTitle { get; }

        DrawableFontSettings SummaryLegendTitle { get; }

        DrawableFontSettings SummaryLegendItemDescription { get; }

        DrawableFontSettings SummaryLegendItemIcon { get; }

        DrawableFontSettings SummaryText { get; }

        DrawableFontSettings SummaryIcon { get; }

        DrawableFontSettings SummarySectionHeader { get; }
    }
}
