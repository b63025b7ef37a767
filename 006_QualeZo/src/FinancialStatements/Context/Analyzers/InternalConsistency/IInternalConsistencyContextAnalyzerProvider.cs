/*
 * Returns an internal consistency analyzer for a given note detector instance.
 */
using QualeZo.FinancialStatements.Context.Detectors.Notes;

namespace QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency
{
    public interface IInternalConsistencyContextAnalyzerProvider
    {
        IInternalConsistencyContextAnalyzer GetAnalyzer(INoteDetector noteDetector);
    }
}
