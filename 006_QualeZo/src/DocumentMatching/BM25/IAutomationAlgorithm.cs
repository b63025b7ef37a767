/*
 * Declares one matching step that takes a document matching row and a document group, with a flag
 * for size-relative matching.
 */
using QualeZo.Models;

namespace QualeZo.DocumentMatching.BM25
{
    public interface IAutomationAlgorithm
    {
        void RunMatching(DocumentMatchingRow row, DocumentGroup group, bool sizeRelativeMatching);
    }
}
