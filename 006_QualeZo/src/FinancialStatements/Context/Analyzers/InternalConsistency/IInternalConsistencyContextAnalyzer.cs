using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Models;
using static QualeZo.Models.Internal;
using QualeZo.FinancialStatements.Context.Analyzers.NotesInternalConsistency;

namespace QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency
{
    /// <summary>
    /// Produces internal consistency suggestions from a built context graph.
    /// </summary>
    public interface IInternalConsistencyContextAnalyzer
    {
        List<InternalConsistencySuggestion> FindSuggestions(IContextGraph contextGraph);
    }
}
