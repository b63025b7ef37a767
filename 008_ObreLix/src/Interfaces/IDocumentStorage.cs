/*
 * Declares storage for project documents. Documents are available as one flat sequence and also
 * grouped in a string-keyed map per project. They can be created, added, removed, looked up by
 * path, id or hash for an OCR type, saved once indexed, and have page rotations written back to
 * metadata.
 */
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Enums;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObreLix.Interfaces
{
    public interface IDocumentStorage
    {
        void Init();

        IEnumerable<PRIBEVIODocument> Documents { get; }

        ConcurrentDictionary<string, List<PRIBEVIODocument>> DocumentsPerProject { get; }
        
        void AddDocument(PRIBEVIODocument documentToAdd);

        /// <summary>
        /// Removal is keyed by the document's original path and is asynchronous, unlike adding.
        /// </summary>
        Task RemoveDocument(string originalPath);

        void RemoveCurrentProject();

        void SelectProject(string projectId);

        Task<PRIBEVIODocument> CreateDocument(string filepath);

        Task<PRIBEVIODocument> GetDocument(string filePath, OcrType ocrType);

        Task SaveIndexedDocument(PRIBEVIODocument document);

        List<DocumentMetadata> GetDocumentsMetadata();

        Task<PRIBEVIODocument> GetDocumentById(string documentId, OcrType ocrType);

        Task<string> GetDocumentPathByHash(string hash);

        Task UpdatePageRotationsInDocumentMetadata(IPribevioDocument document);
    }
}
