using QualeZo.BitMiracle;
using QualeZo.Models;
using QualeZo.Utils;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObreLix.Services
{
    public class DocumentStorage : IDocumentStorage
    {
        protected readonly ILogger logger;

        private ConcurrentDictionary<string, List<PRIBEVIODocument>> documentsPerProject;

        private readonly IPribevioDataStorage pribevioDataStorage;
        private readonly IFileHashProvider fileHashProvider;
        private readonly IPdfCompressor pdfCompressor;
        private readonly IPdfPasswordService pdfPasswordService;

        private string currentProject;

        private readonly bool useCompression;
        private readonly uint PDF_COMPRESS_THRESHOLD_BYTES;

        public DocumentStorage(IPribevioDataStorage _pribevioDataStorage,
                               IFileHashProvider _fileHashProvider,
                               IPdfCompressor _pdfCompressor,
                               IOptions<StorageSettings> _storageSettings,
                               ILogger _logger,
                               IPdfPasswordService _pdfPasswordService)
        {
            pribevioDataStorage = _pribevioDataStorage;
            fileHashProvider = _fileHashProvider;
            pdfCompressor = _pdfCompressor;
            documentsPerProject = new ConcurrentDictionary<string, List<PRIBEVIODocument>>();

            logger = _logger;

            useCompression = _storageSettings.Value.UseCompression;
            PDF_COMPRESS_THRESHOLD_BYTES = _storageSettings.Value.PdfCompressThresholdBytes;

            pdfPasswordService = _pdfPasswordService;
        }

        /// <summary>
        /// Reinits the storage.
        /// </summary>
        public void Init()
        {
            // Replaces the dictionary rather than clearing it, so callers holding the old
            // DocumentsPerProject keep the old contents; currentProject is left as it was.
            documentsPerProject = new ConcurrentDictionary<string, List<PRIBEVIODocument>>();
        }

        /// <summary>
        /// Gets the documents.
        /// NOTE: Using interface IEnumerable to prevent modifications of underlying collection
        /// </summary>
        public IEnumerable<PRIBEVIODocument> Documents => 
            currentProject != null && documentsPerProject.TryGetValue(currentProject, out List<PRIBEVIODocument> documents) ? documents : Enumerable.Empty<PRIBEVIODocument>();

        /// <summary>
        /// Gets the documents dictionary per project.
        /// </summary>
        public ConcurrentDictionary<string, List<PRIBEVIODocument>> DocumentsPerProject => documentsPerProject;

        /// <summary>
        /// Adds the document.
        /// </summary>
        /// <param name="documentToAdd">The document to be added.</param>
        public void AddDocument(PRIBEVIODocument documentToAdd)
        {
            if (string.IsNullOrEmpty(currentProject))
            {
                throw new InvalidOperationException("Current project must be set first");
            }

            // Make sure that the project exists.
            if (!documentsPerProject.ContainsKey(currentProject))
            {
                documentsPerProject[currentProject] = new List<PRIBEVIODocument>();
            }

            // Duplicates are detected with List.Contains, which uses PRIBEVIODocument's equality; the
            // same document added twice is stored once.
            if (!documentsPerProject[currentProject].Contains(documentToAdd))
            {
                documentsPerProject[currentProject].Add(documentToAdd);
            }
        }

        /// <summary>
        /// Removes the document.
        /// </summary>
        /// <param name="originalPath">The original path.</param>
        public async Task RemoveDocument(string originalPath)
        {
            if (string.IsNullOrEmpty(originalPath))
            {
                throw new InvalidOperationException("Original path must be specified to identify document in metadata");
            }

            if (string.IsNullOrEmpty(currentProject))
            {
                throw new InvalidOperationException("Current project must be set first");
            }

            if (!documentsPerProject.ContainsKey(currentProject))
            {
                throw new InvalidOperationException("Current project is not existing on document storage.");
            }

            // Get Id of document while removing it from the document metadata.
            string documentId = await pribevioDataStorage.RemoveDocumentFromDocumentMetadata(currentProject, originalPath);
            if (!string.IsNullOrEmpty(documentId))
            {
                if (documentsPerProject[currentProject].Any(doc => doc.Id == documentId))
                {
                    // RemoveAll drops every in-memory entry sharing the id, covering duplicates
                    // added by CreateDocument.
                    documentsPerProject[currentProject].RemoveAll(doc => doc.Id == documentId);
                    pribevioDataStorage.RemoveDocument(currentProject, documentId);
                }
            }
        }

        /// <summary>
        /// Removes the current project.
        /// </summary>
        public void RemoveCurrentProject()
        {
            if (string.IsNullOrEmpty(currentProject))
            {
                throw new InvalidOperationException("Current project must be set first");
            }

            documentsPerProject.TryRemove(currentProject, out _);
            // Cleared to empty, so later calls that check currentProject throw until a project is
            // selected again.
            currentProject = string.Empty;
        }

        /// <summary>
        /// Selects a given project with the specified current project identifier.
        /// </summary>
        /// <param name="projectId">The current project.</param>
        /// <remarks> To reset the selected project, pass in <code>null</code></remarks>
        public void SelectProject(string projectId)
        {
            currentProject = projectId;
        }

        /// <summary>
        /// Creates the document from a file
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns>Document.</returns>
        public async Task<PRIBEVIODocument> CreateDocument(string filepath)
        {
            // Requires a current project; the extension is lowercased with the invariant culture
            // so ".PDF" and ".pdf" take the same path.
            var fileInfo = new FileInfo(filepath);
            string extension = fileInfo.Extension.ToLower(CultureInfo.InvariantCulture);

            // Create document hash
            string hash = fileHashProvider.GetFileHash(filepath);

            // Generate DocumentMetadata
            DocumentMetadata documentMetadata = pribevioDataStorage.CreateDocumentMetadata(currentProject, filepath, hash);
            string outputPath = documentMetadata.DocumentPath;
            string password = pdfPasswordService.GetPassword(filepath);

            using (var ms = new MemoryStream()) //in-memory output pdf
            {
                if (extension != ".pdf")
                {
                    //convert the file into a PDF in memory first
                    PdfUtils.WriteIntoPdf(filepath, ms);
                    try
                    {
                        // Compression only runs when enabled in settings, the compressor is
                        // available and the source file is larger than the threshold; the size
                        // tested is the original file's, not the converted PDF's.
                        if(useCompression && pdfCompressor.IsAvailable && fileInfo.Length > PDF_COMPRESS_THRESHOLD_BYTES) 
                        {
                            await pdfCompressor.CompressPdfStream(ms, password);

                        }
                        SaveStreamToFile(outputPath, ms);
                    }
                    catch(Exception ex)
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Error, "Error during compression of converted PDF file: " + ex.Message));

                        // fallback: convert directly into the output file, but dont compress document
                        PdfUtils.WriteIntoPdf(filepath, outputPath);
                    }
                }
                else if (useCompression && pdfCompressor.IsAvailable && fileInfo.Length > PDF_COMPRESS_THRESHOLD_BYTES)
                {
                    // compress the PDF file into the in-memory output stream
                    try
                    {
                        await pdfCompressor.CompressPdfToStream(filepath, ms, password);
                        SaveStreamToFile(outputPath, ms);
                    }
                    catch (Exception ex)
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Error, "Error during compression of PDF file: " + ex.Message));
                        // File.Copy throws if outputPath already exists, for example after
                        // SaveStreamToFile created it before failing.
                        File.Copy(filepath, outputPath); //fallback: copy uncompressed doc
                    }
                }
                else
                {
                    // just copy the PDF document to conserve memory
                    BitMiracleEditing.CopyPdf(filepath, outputPath, password);
                }
            }
           
            var document = new PRIBEVIODocument
            {
                Id = documentMetadata.Id,
                FilePath = outputPath, // use the local file path (memory stream is temporary)
                FileName = System.IO.Path.GetFileName(outputPath),
                DisplayName = documentMetadata.DisplayName,
                ImportedAt = DateTime.UtcNow,
                ImportedBy = "ObreLix",
                UserCulture = CultureInfo.CurrentCulture,
            };

            // Store document metadata in document metadata file
            await pribevioDataStorage.SaveDocumentMetadata(currentProject, documentMetadata);

            // Store document in memory
            if (!documentsPerProject.ContainsKey(currentProject))
            {
                documentsPerProject[currentProject] = new List<PRIBEVIODocument>();
            }
            // Unlike AddDocument, this adds without a duplicate check, so importing the same file
            // twice yields two in-memory entries.
            documentsPerProject[currentProject].Add(document);

            return document;
        }

        private static void SaveStreamToFile(string outputPath, MemoryStream ms)
        {
            using (FileStream fileToWrite = new FileStream(outputPath, FileMode.Create, FileAccess.Write))            
                ms.WriteTo(fileToWrite);                
        }


        /// <summary>
        /// Gets the document by Id.
        /// </summary>
        /// <param name="documentId">The document Id.</param>
        /// <param name="ocrType">Type of OCR it will use.</param>
        /// <returns>Document.</returns>
        public async Task<PRIBEVIODocument> GetDocumentById(string documentId, OcrType ocrType)
        {
            IPribevioDocument document = await pribevioDataStorage.GetDocumentByIdAsync(currentProject, documentId, ocrType);

            return document as PRIBEVIODocument;
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="ocrType">Type of OCR the document should be loaded for.</param>
        /// <returns>Document.</returns>
        public async Task<PRIBEVIODocument> GetDocument(string filePath, OcrType ocrType)
        {
            PRIBEVIODocument document = null;
            string hash = fileHashProvider.GetFileHash(filePath);

            // Get matching document from metadata
            DocumentMetadata docMeta = await GetDocumentMetadataByHash(hash);

            if (docMeta != null)
            {
                // Get document from datastorage
                IPribevioDocument idoc = await pribevioDataStorage.GetDocumentByIdAsync(currentProject, docMeta.Id, ocrType);
                document = idoc as PRIBEVIODocument;
            }

            return document;
        }

        /// <summary>
        /// Saves the indexed document.
        /// </summary>
        /// <param name="document">The document.</param>
        public async Task SaveIndexedDocument(PRIBEVIODocument document)
        {
            await pribevioDataStorage.SaveDocumentAsync(currentProject, document);
        }

        /// <summary>
        /// Gets the document metadata.
        /// </summary>
        /// <returns>Document metadata.</returns>
        public List<DocumentMetadata> GetDocumentsMetadata()
        {
            // Blocks the calling thread on the async load; Task.Run keeps the await off the
            // caller's synchronization context.
            var docCollection = Task.Run(async () => await pribevioDataStorage.GetDocumentMetadataAsync(currentProject)).Result;
            return docCollection.DocumentsMetadata;
        }

        /// <summary>
        /// Gets the document path by hash.
        /// </summary>
        /// <param name="documentHash">The document hash.</param>
        /// <returns>Document path.</returns>
        public async Task<string> GetDocumentPathByHash(string documentHash)
        {
            DocumentMetadata docMeta = await GetDocumentMetadataByHash(documentHash);
            if (docMeta != null)
            {
                return docMeta.DocumentPath;
            }

            // An empty string, not null, signals that no document has this hash.
            return string.Empty;
        }

        private async Task<DocumentMetadata> GetDocumentMetadataByHash(string hash)
        {
            DocumentMetadata docMeta = null;
            DocumentsMetadataCollection docCollection = await pribevioDataStorage.GetDocumentMetadataAsync(currentProject);
            // Returns the first entry whose original hash matches, or null; later entries with the
            // same hash are never seen.
            foreach (DocumentMetadata metadata in docCollection.DocumentsMetadata)
            {
                if (metadata.OriginalDocumentHash == hash)
                {
                    docMeta = metadata;
                    break;
                }
            }
            return docMeta;
        }

        /// <summary>
        /// Updates the pagerotations for documentmetadata based on document that was provided.
        /// </summary>
        /// <param name="document">The document.</param>
        public async Task UpdatePageRotationsInDocumentMetadata(IPribevioDocument document)
        {
            DocumentsMetadataCollection collection = await pribevioDataStorage.GetDocumentMetadataAsync(currentProject);
            DocumentMetadata metadata = collection.DocumentsMetadata.FirstOrDefault(x => x.Id == document.Id);
            if (metadata == null)
            {
                return;
            }

            List<PageAndRotation> pageRotations = new List<PageAndRotation>();
            // Pages are numbered from 1. Only pages whose actual rotation differs from their
            // original rotation are recorded, e.g. a 4-page document with page 3 turned gives one
            // entry, PageNumber 3.
            for (int i = 1; i <= document.GetNumPages(); i++)
            {
                PageRotationData data = document.GetPageRotation(i);
                if (data.Rotation != data.ActualRotation)
                {
                    pageRotations.Add(new PageAndRotation { PageNumber = i, Rotation = data.ActualRotation });
                }
            }

            // When no page differs, previously stored rotations are cleared so pages turned back
            // are not restored rotated.
            if (pageRotations.Count > 0 || (metadata.PageRotations != null && metadata.PageRotations.Any()))
            {
                metadata.PageRotations = pageRotations;
                await pribevioDataStorage.SaveDocumentMetadataAsync(collection);
            }
        }
    }
}
