/*
 * Extends the processor library's document contract with the state this application keeps per
 * document: identity, file size, indexing progress and flags, integrity flags, OCR state, group,
 * detected tables, indexes and retention. It also exposes per-page rotation, page count, page
 * sizes and a document processor for callers that need the page geometry.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using QualeZo.TableDetection;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace QualeZo.Models.Documents
{
    public interface IDocument : IxdeLia.Index.Processor.Interfaces.IDocument
    {
        Guid Guid { get; }

        long FileSizeBytes { get; set; }

        string FileSizeHumanReadable { get; set; }

        IndexingProgress IndexingProgress { get; }

        bool IsIndexing { get; set; }

        bool IsIndexed { get; set; }

        bool Missing { get; set; }
        bool Corrupted { get; set; }
        bool Compressed { get; set; }
        /// <summary>
        /// ChecksumMismatch has no setter, so implementers derive it and callers cannot assign it
        /// as they can the other integrity flags.
        /// </summary>
        bool ChecksumMismatch { get; }

        DocumentOCRState OCRState { get; set; }

        DocumentGroup Group { get; set; }

        IDocumentTables DocumentTables { get; set; }

        bool AzureOcrEnabled { get; set; }

        IndexCollection Indexes { get; set; }

        bool UseExistingTables { get; set; }

        PageRotationData GetPageRotation(int pageNumber);

        int GetNumPages();

        /// <summary>
        /// Keyed by page number, each entry holds that page's width and height as a tuple.
        /// </summary>
        Dictionary<int, (double width, double height)> GetWidthHeightByPage();

        DocumentProcessor GetDocumentProcessor();

        long GetFileSizeInBytes(bool invalidate = false, Stream stream = null);

        void PopulateCachedDocumentData();

        Retention Retention { get; set; }
    }

}
