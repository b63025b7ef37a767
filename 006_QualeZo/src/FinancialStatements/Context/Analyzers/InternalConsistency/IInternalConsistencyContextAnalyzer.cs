/*
 * Declares an analyzer that reads a built context graph and returns a list of internal consistency
 * suggestions found in it.
 */
using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context.Detectors.Notes;
using QualeZo.FinancialStatements.InternalConsistency;
using QualeZo.Models;

namespace QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency
{
    public interface IInternalConsistencyContextAnalyzer
    {
        List<InternalConsistencySuggestion> FindSuggestions(IContextGraph contextGraph);
    }
}
