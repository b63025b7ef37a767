/*
 * Creates a typed document of any Document subtype from a document storage and a stored metadata
 * object.
 */
using QualeZo.Models;
using QualeZo.Storage;
using QualeZo.Models.Documents;

namespace QualeZo.Interfaces
{
    public interface IDocumentFactory<TDocument>
        where TDocument : Document
    {
        TDocument Create(IDocumentStorage<TDocument> documentStorage, IxdeLia.Domain.Models.Documents.DocumentMetadataDao dao);
    }
}
