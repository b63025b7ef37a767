using IxdeLia.Index.Processor.Models;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using QualeZo.Models;
using QualeZo.Models.Documents;
using ObreLix.Models.DataStorage.Enums;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Defines the methods for manipulation over data in xml file storage.
    /// </summary>
    public interface IBinaryDataStorage
    {
        /// <summary>
        /// Save document to path.
        /// </summary>
        /// <param name="document">File storage document.</param>
        /// <param name="projectId">Project unique id.</param>
        Task SaveDocument(IPribevioDocument document, string projectId);

        /// <summary>
        /// Synchronous overload that stores a document together with its index and per-page tables,
        /// keyed by page number.
        /// </summary>
        void SaveDocument(IDocument document, string projectId, IndexCollection index, Dictionary<int, List<Table>> tables);

        Task SaveCachedDocument(IPribevioDocument document, string path);

        /// <summary>
        /// The OCR type defaults to None when the caller does not specify one.
        /// </summary>
        Task<IPribevioDocument> ReadDocumentById(string projectId, string id, OcrType ocrType = OcrType.None);

        /// <summary>
        /// Save project thumbnail image.
        /// </summary>
        /// <param name="projectThumbnail"><see cref="Image"/> to save.</param>
        /// <param name="projectId">Opened project id.</param>
        /// <returns></returns>
        Task<string> SaveProjectThumbnail(Image projectThumbnail, string projectId);

        /// <summary>
        /// Removes a single document from the given project.
        /// </summary>
        void DeleteDocument(string projectId, string documentId);
    }
}
