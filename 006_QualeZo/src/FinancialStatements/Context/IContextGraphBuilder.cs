/*
 * Declares building a context graph for one document, given a display name and algorithm settings;
 * detectors and analyzers take that graph as input.
 */
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.Detectors;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements.Context.Detectors.Year;
using QualeZo.FinancialStatements.Context.Detectors;

namespace QualeZo.FinancialStatements.Context
{
    public interface IContextGraphBuilder
    {
        IContextGraph BuildGraph(IDocument document, string documentDisplayName, AlgorithmSettings algorithmSettings);
    }
}
