using System.Collections.Generic;
using System.IO;
using QualeZo.Models;

namespace QualeZo.Interfaces
{
    /// <summary>
    /// Writes document streams into storage and removes them by document or by part id.
    /// </summary>
    public interface IFileSerializer<TDocument>
        where TDocument : Document
    {
        /// <summary>
        /// partIdsToExclude defaults to null. Part ids listed in it are not removed.
        /// </summary>
        bool RemoveAllDocuments(List<string> partIdsToExclude = null);

        bool RemoveDocuments(List<TDocument> documents);

        /// <summary>
        /// forceSaveNew defaults to false. Returns a string.
        /// </summary>
        string SaveDocumentStream(TDocument document, Stream stream, bool forceSaveNew = false);

        /// <summary>
        /// chunkIdsInUse lists the chunk ids that are still in use.
        /// </summary>
        void CleanupCustomXML(IEnumerable<string> chunkIdsInUse);

        /// <summary>
        /// Saves stream documents just like document model documents, but without chunking and with a different partID naming format.
        /// </summary>
        List<string> SaveDocumentsUnchunked(Dictionary<string, string> documents);
    }
}
