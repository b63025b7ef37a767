using System.Collections.Generic;
using QualeZo.FinancialStatements;
using QualeZo.Models.FinancialStatements.ReviewItems;

namespace ObreLix.Services.Suggestions
{
    /// <summary>
    /// Generates the review item suggestions of one test from a document's context graph.
    /// </summary>
    public interface ISuggestionProvider
    {
        IEnumerable<ReviewItemSuggestion> GenerateSuggestions(IContextGraph graph);
    }
}
