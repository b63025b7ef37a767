/*
 * Declares document indexing: blocking single-document or batch runs with cancellation and
 * optional progress, and a non-blocking variant. It also covers indexing OCR page results per
 * document, removing indexes, and reading progress for normal and priority work. An event is
 * raised when document indexing finishes.
 */
using QualeZo.Models;
using QualeZo.Indexes;
using System.Collections.Generic;
using System.Threading;
using System;
using IxdeLia.Index.Processor.Interfaces;

namespace QualeZo.Interfaces
{
    public interface IIndexDocuments
    {
        IProgress GetProgress();
        IProgress GetPriorityProgress();
        void IndexDocument(Document document, CancellationToken cancellationToken, string base64Content = null, IProgress progress = null);
        bool IndexDocuments(CancellationToken cancellationToken, IProgress progress, params Document[] documents);
        void IndexOcrResults(Dictionary<Document, List<IAzurePage>> documentPages, CancellationToken cancellationToken);
        void RemoveIndicesForDocuments(params Document[] documentsToRemove);
        void IndexDocumentNonBlocking(Document document, CancellationToken cancellationToken);
        event EventHandler DocumentIndexingFinished;
        int IsIndexing { get; }
    }
}
