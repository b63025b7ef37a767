/*
 * Exposes only a document's file name, as a read-only property.
 */
namespace IxdeLia.Index.Processor.Interfaces
{
    public interface IDocument
    {
        string FileName { get; }
    }
}
