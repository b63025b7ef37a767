/*
 * Chooses the analyzer to match the note detector. A JapaneseNoteDetector gets the Japanese
 * analyzer, and every other detector, including null, gets the base one.
 */
using QualeZo.FinancialStatements.Context.Detectors.Notes;

namespace QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency
{
    public class InternalConsistencyContextAnalyzerProvider : IInternalConsistencyContextAnalyzerProvider
    {
        public IInternalConsistencyContextAnalyzer GetAnalyzer(INoteDetector noteDetector)
        {
            if (noteDetector is JapaneseNoteDetector)
            {
                return new JapaneseInternalConsistencyContextAnalyzer();
            }

            return new InternalConsistencyContextAnalyzer();
        }
    }
}
