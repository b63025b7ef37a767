/*
 * Extends IBaseDrawablePage with suggestion counts, overall or per ReviewStatus, and a running
 * computation fed from the current selection.
 */
using System.Collections.Generic;
using QualeZo.Models;

namespace ObreLix.Models.Drawing.Pages
{
    public interface IDrawablePage : IBaseDrawablePage
    {
        int GetSuggestionCount();

        int GetSuggestionCount(ReviewStatus reviewStatus);

        void AddSelectionToRunningComputation(bool shouldRemoveHighlight = false);

        List<string> GetCurrentSelectedIndexes();

        void ClearRunningComputation();
    }
}
