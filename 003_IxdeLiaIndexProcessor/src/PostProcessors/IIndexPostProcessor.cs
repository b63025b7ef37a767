/*
 * Contract for a step that receives a document's whole index collection.
 */
using IxdeLia.Index.Processor.Models;

namespace IxdeLia.Index.Processor.PostProcessors
{
    public interface IIndexPostProcessor
    {
        void Process(IndexCollection indexCollectionForDocument);
    }
}
