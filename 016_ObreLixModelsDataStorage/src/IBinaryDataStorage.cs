using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using ObreLix.Models.DataStorage.Enums;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage
{
    /// <summary>
    /// Interface for binary storage of data manipulation
    /// </summary>
    public interface IBinaryDataStorage
    {
        /// <summary>
        /// Save document to binary pdf
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="projectId">Project where to save document</param>>
        Task SaveDocument(IPribevioDocument document, string projectId);

        /// <summary>
        /// Save document to binary pdf
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="projectId">Project where to save document</param>>
        /// <param name="index">Documents index</param>
        /// <param name="tables">Documents tables</param>
        void SaveDocument(IDocument document, string projectId, IndexCollection index, Dictionary<int, List<Table>> tables);

        /// <summary>
        /// Save cached document to a new path
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="path">Target path</param>
        Task SaveCachedDocument(IPribevioDocument document, string path);

        /// <summary>
        /// Delete the document pdf from directory
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="documentId">Document id</param>
        void DeleteDocument(string projectId, string documentId);

        /// <summary>
        /// Read document by id
        /// </summary>
        /// <param name="projectId">Project where document exists</param>
        /// <param name="id">Document id</param>
        /// <param name="ocrType">Ocr type selected for document</param>
        Task<IPribevioDocument> ReadDocumentById(string projectId, string id, OcrType ocrType = OcrType.None);

        /// <summary>
        /// Save project thumbnail in project directory as project id
        /// </summary>
        /// <param name="projectThumbnail">Image projectThumbnail</param>
        /// <param name="projectId">Project where thumbnail will be saved</param>
        /// <returns>Path to thumbnail file</returns>
        Task<string> SaveProjectThumbnail(Image projectThumbnail, string projectId);
    }
}
