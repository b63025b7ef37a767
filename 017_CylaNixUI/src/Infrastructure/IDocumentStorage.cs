/*
 * Supplies all base documents, which the temporary-documents dialog scans for expired retention.
 */
using System.Collections.Generic;
using QualeZo.Models;

namespace CylaNix.UI.Infrastructure
{
    public interface IDocumentStorage
    {
        IEnumerable<Document> GetAllBaseDocuments();
    }
}
