/*
 * Packs the pages of queued documents into PDF batches for OCR requests, recording which source
 * document and page each batch page came from. Callers enqueue documents, and a worker thread
 * started by the constructor dequeues them and appends every page that passes the checks to the
 * open batch. A batch is closed into requestMap and documentsBinary when it reaches maxPages or
 * when its estimated byte size passes maxSize. After SignalDoneIngesting, the worker drains the
 * queue, closes any partial batch and sets DoneProcessingEvent. DoneOrFirstDocumentFoundEvent is
 * also set as soon as the first page is added, so a consumer can start early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using log4net;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.OCR;
using QualeZo.Utils;
using DevExpress.Pdf;
using DevExpress.XtraPrinting;

namespace QualeZo.Services;

public class OCRDocumentsMapping : IDisposable
{
    private readonly Queue<IDocument> documentQueue = new Queue<IDocument>();
    /// <summary>
    /// One entry per closed request; entry i lines up with documentsBinary[i], the saved PDF of
    /// that request.
    /// </summary>
    private readonly List<OCRDocumentMap[]> requestMap = new List<OCRDocumentMap[]>();
    private readonly List<byte[]> documentsBinary = new List<byte[]>();
    /// <summary>
    /// Map of the open batch: slot n names the source of batch page n, counting from 1; slot 0 is
    /// never written, hence the array length of maxPages + 1.
    /// </summary>
    private OCRDocumentMap[] currentRequestContents;
    private DocumentProcessor currentDocument;
    /// <summary>
    /// Auto-reset, so one Set wakes the worker once; it is set on each enqueue and on
    /// SignalDoneIngesting.
    /// </summary>
    private readonly EventWaitHandle WorkForThreadEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    public readonly EventWaitHandle DoneProcessingEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
    /// <summary>
    /// Set by whichever comes first: the first page entering a batch or the end of processing.
    /// </summary>
    public readonly EventWaitHandle DoneOrFirstDocumentFoundEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
    private readonly ILog logger;
    private readonly int maxPages;
    private readonly long maxSize;
    /// <summary>
    /// Running estimate of the open batch's saved size, replaced by an exact measurement once it
    /// passes maxSize.
    /// </summary>
    private long currentDocumentApproximateSize;
    private readonly double maxPageDimensionInch;
    private readonly bool forceIngestion;
    private readonly Action<string> showInformationMessage;
    private Thread workerThread;
    private bool FirstDocFound = false;
    private bool DoneIngesting = false;

    public bool DoneProcessing { get; private set; } = false;
    public int TotalPages { get; private set; } = 0;
    public int TotalDocuments { get; private set; } = 0;
    public int Length => requestMap.Count;

    public OCRDocumentsMapping(Action<string> _showInformationMessage,
        int _maxPagesPerDocument = 200, double _maxDocumentSizeMB = 20, double _maxPageDimensionInch = 17,
        bool _forceIngestion = false)
    {
        logger = CoreGlobals.Logger;
        showInformationMessage = _showInformationMessage;
        forceIngestion = _forceIngestion;
        maxPageDimensionInch = _maxPageDimensionInch;
        maxPages = _maxPagesPerDocument;
        // Megabytes are decimal here: the default of 20 gives 20,000,000 bytes.
        maxSize = (long)Math.Floor(_maxDocumentSizeMB * 1000 * 1000);
        currentRequestContents = CreateNewDocumentMapArray();
        currentDocument = new DocumentProcessor();
        currentDocument.CreateEmptyDocument();
        currentDocumentApproximateSize = 0;

        StartWorkerThread();
    }

    public OCRDocumentMap[] GetOCRDocumentMapsForRequest(int requestId)
    {
        // requestId is the zero-based index of a closed request, in the order the requests were
        // finished.
        return requestMap.ElementAt(requestId);
    }

    public List<OCRDocumentMap[]> GetRequestMap()
    {
        return requestMap;
    }

    public void EnqueueDocumentForProcessing(IDocument doc)
    {
        lock (documentQueue)
        {
            documentQueue.Enqueue(doc);
            WorkForThreadEvent.Set();
        }
    }

    public void EnqueueDocumentsForProcessing(IEnumerable<IDocument> docs)
    {
        foreach (var doc in docs)
        {
            EnqueueDocumentForProcessing(doc);
        }
    }

    public void SignalDoneIngesting()
    {
        DoneIngesting = true;
        WorkForThreadEvent.Set();
    }

    public List<byte[]> GetDocumentsBinary()
    {
        return documentsBinary;
    }

    public override string ToString()
    {
        StringBuilder strBldr = new StringBuilder("");
        Document docToCompare = null;

        for (int i = 0; i < requestMap.Count; i++)
        {
            strBldr.AppendLine("Request " + i + ":");
            OCRDocumentMap[] map = requestMap.ElementAt(i);
            // Slot 0 is unused, so printing starts at batch page 1; a file name is printed only
            // when the source document differs from the previous page's.
            for (var pageNum = 1; pageNum < map.Length; pageNum++)
            {
                if (map[pageNum] != null)
                {
                    var docName = map[pageNum];
                    if (docToCompare != docName.Doc)
                    {
                        docToCompare = docName.Doc as Document;
                        strBldr.AppendLine("\t" + docName.Doc.FileName);
                    }

                    strBldr.AppendLine("\t\t" + pageNum + " => " + docName.Page);
                }
            }

            strBldr.AppendLine("");
        }

        return strBldr.ToString();
    }

    public void Dispose()
    {
        try
        {
            workerThread.Abort();
        }
        catch (Exception exception)
        {
            logger?.Error("Dispose->AbortWorkerThread", exception);
        }

        try
        {
            currentDocument.Dispose();
        }
        catch (Exception) { }

        // Setting DoneIngesting and waking the event lets a worker blocked in WaitOne leave its
        // loop.
        DoneIngesting = true;
        WorkForThreadEvent?.Set();

        requestMap?.Clear();
        documentsBinary?.Clear();
        currentRequestContents = null;
        documentQueue?.Clear();
    }

    private void ProcessQueue()
    {
        try
        {
            // The loop ends only when ingestion is signalled done and the queue is empty, so every
            // document enqueued before SignalDoneIngesting is processed.
            while (!DoneIngesting || documentQueue.Count > 0)
            {
                bool wasDequeued = false;
                IDocument queuedDoc = null;
                lock (documentQueue)
                {
                    if (documentQueue.Count > 0)
                    {
                        queuedDoc = documentQueue.Dequeue();
                        wasDequeued = true;
                        WorkForThreadEvent.Reset();
                    }
                }

                if (!wasDequeued)
                {
                    WorkForThreadEvent.WaitOne(); // note that this is currently not interruptable
                    continue;
                }

                ProcessDocument(queuedDoc);
            }

            // Needed if we have more pages available then maxPages
            // Will already have done FinishCurrentRequest at max pages otherwise
            if (GetCurrentPage() >= 1)
            {
                FinishCurrentRequest();
            }


            DoneProcessing = true;
            DoneProcessingEvent.Set();
            DoneOrFirstDocumentFoundEvent.Set();
        }
        catch (Exception e)
        {
            logger?.Error(nameof(ProcessQueue), e);
        }
    }

    private void ProcessDocument(IDocument doc)
    {
        try
        {
            using (DocumentProcessor docProcessor = doc.GetDocumentProcessor())
            {
                // A page's share of the file is the file size divided by the page count, padded by
                // 30%: a 1,000,000-byte file of 4 pages gives ceil(250,000 × 1.3) = 325,000 bytes
                // per page.
                var approxPageSize = (long)Math.Ceiling((double)doc.GetFileSizeInBytes() / (double)docProcessor.Document.Pages.Count * 1.3);
                // Could not open document or document already processed
                if (docProcessor == null ||
                    (!forceIngestion && doc.OCRState == DocumentOCRState.IxdeLiaOcr))
                {
                    // Documents whose OCRState is IxdeLiaOcr are skipped unless forceIngestion is
                    // set.
                    return; // Note that some scanned documents may also fail to load
                }

                bool currentDocumentContributed = false;
                for (var pageNum = 1; pageNum <= docProcessor.Document.Pages.Count; pageNum++)
                {
                    var page = docProcessor.GetPage(pageNum);

                    // The inch limit is converted with CoreConstants.StandardDPI; a page over it
                    // in width or height is left out and does not count toward TotalPages.
                    if (page.MediaBox.Width > maxPageDimensionInch * CoreConstants.StandardDPI ||
                        page.MediaBox.Height > maxPageDimensionInch * CoreConstants.StandardDPI)
                    {
                        continue; // Skip this page, as it is too big
                    }

                    // The check runs before the next page is added, so the previous page's
                    // estimate may already have pushed the batch past maxSize.
                    if (currentDocumentApproximateSize > maxSize)
                    {
                        // Need to check this or for some weird reason it falls under or
                        // over by a few bytes
                        currentDocumentApproximateSize = GetPreciseCurrentDocumentSize();
                        using var carriedDocument = new DocumentProcessor();
                        carriedDocument.CreateEmptyDocument();
                        var carriedMaps = new List<OCRDocumentMap>();
                        // Trailing pages are moved out until the measured size fits or one page
                        // remains; inserting each at index 0 keeps the carried pages in their
                        // original order.
                        while (currentDocumentApproximateSize > maxSize && currentDocument.Document.Pages.Count > 1)
                        {
                            logger?.Debug("Page " + pageNum + " would push document over size limit. Moving to new document.");
                            // The removed page and its map entry are carried into the next
                            // request.
                            carriedDocument.Document.Pages.Insert(0, currentDocument.Document.Pages.Last());
                            carriedMaps.Insert(0, currentRequestContents[GetCurrentPage()]);
                            currentRequestContents[GetCurrentPage()] = null;
                            RemoveLastPage();
                            currentDocumentApproximateSize = GetPreciseCurrentDocumentSize();
                        }

                        // Well we tried, but any single page will cause us to go over size
                        if (currentDocumentApproximateSize > maxSize)
                        {
                            // Here a single remaining page exceeds maxSize on its own: it and its
                            // map entry are dropped, the user is told, and the now empty batch
                            // stays open instead of being finished.
                            var oversizedMap = currentRequestContents[GetCurrentPage()];
                            logger?.Warn("function=OCRDocumentsMappingConstructor;" +
                                         "message=Page Exceeds maximum size on its own;" +
                                         "pageNumber=" + oversizedMap.Page);
                            currentRequestContents[GetCurrentPage()] = null;
                            RemoveLastPage();

                            String message = String.Format("Page {0} in Document {1} is too large for OCR.", oversizedMap.Page, oversizedMap.Doc.FileName) + Environment.NewLine +
                                "Maximum size is: " + FormatterCore.ConvertFileSizeToHumanReadable(maxSize) + ", file size is: "
                                + FormatterCore.ConvertFileSizeToHumanReadable(currentDocumentApproximateSize);
                            showInformationMessage(message);
                            currentDocumentApproximateSize = GetPreciseCurrentDocumentSize();
                        }
                        else
                        {
                            // The trimmed batch fits, so it is closed and a fresh batch receives
                            // the carried pages.
                            FinishCurrentRequest();
                        }

                        // Each carried page is re-added to the open batch, and its map entry goes
                        // into the slot that matches its new position.
                        for (var carriedIndex = 0; carriedIndex < carriedMaps.Count; carriedIndex++)
                        {
                            currentDocument.Document.Pages.Add(carriedDocument.Document.Pages[carriedIndex]);
                            currentRequestContents[GetCurrentPage()] = carriedMaps[carriedIndex];
                        }
                        if (carriedMaps.Count > 0)
                        {
                            currentDocumentApproximateSize = GetPreciseCurrentDocumentSize();
                        }
                    }

                    // Document Contains Pages we should Index
                    currentDocumentApproximateSize += approxPageSize;
                    currentDocument.Document.Pages.Add(page);
                    currentDocumentContributed = true;
                    TotalPages += 1;

                    // The map slot equals the batch's new page count, so batch page 3 records the
                    // source document and that page's number within it.
                    currentRequestContents[GetCurrentPage()] = new OCRDocumentMap(doc, pageNum);

                    // Reaching maxPages closes the batch at once; with the default of 200, the
                    // 200th page finishes the request.
                    if (GetCurrentPage() >= maxPages)
                    {
                        FinishCurrentRequest();
                    }

                    if (!FirstDocFound)
                    {
                        DoneOrFirstDocumentFoundEvent.Set();
                        FirstDocFound = true;
                    }
                }
                // A document counts toward TotalDocuments only if at least one of its pages was
                // added.
                if (currentDocumentContributed)
                {
                    TotalDocuments += 1;
                }
            }
        }
        catch (IOException) { logger?.Error("OCRDocumentsMapping FileNotFound"); }
        catch (Exception e)
        {
            logger?.Error(nameof(OCRDocumentsMapping), e);
        }
    }

    private void StartWorkerThread()
    {
        if (workerThread == null)
        {
            workerThread = new Thread(ProcessQueue);
            workerThread.Start();
        }
    }

    /// <summary>
    /// Closes the open batch: its map goes into requestMap and its saved PDF bytes into
    /// documentsBinary at the same index, then a new empty batch, map and size estimate take their
    /// place.
    /// </summary>
    private void FinishCurrentRequest()
    {
        requestMap.Add(currentRequestContents);
        lock (documentsBinary)
        {
            byte[] currentDocumentBinary = null;
            using (MemoryStream ms = new MemoryStream())
            {
                currentDocument.SaveDocument(ms);
                ms.Seek(0, SeekOrigin.Begin);
                currentDocumentBinary = ms.ToArray();
            }

            documentsBinary.Add(currentDocumentBinary);
        }
        currentRequestContents = CreateNewDocumentMapArray();
        currentDocument = new DocumentProcessor();
        currentDocument.CreateEmptyDocument();
        currentDocumentApproximateSize = 0;
    }

    /// <summary>
    /// Page count of the open batch, which is also the slot number of its last page in
    /// currentRequestContents.
    /// </summary>
    private int GetCurrentPage()
    {
        return currentDocument.Document.Pages.Count;
    }

    private OCRDocumentMap[] CreateNewDocumentMapArray()
    {
        return new OCRDocumentMap[maxPages + 1];
    }


    private void RemoveLastPage()
    {
        currentDocument.Document.Pages.RemoveAt(currentDocument.Document.Pages.Count - 1);
    }

    /// <summary>
    /// Measures the exact size by saving the batch to memory; this costs more than the running
    /// estimate, so it is called only once the estimate passes maxSize.
    /// </summary>
    private long GetPreciseCurrentDocumentSize()
    {
        using (MemoryStream ms = new MemoryStream())
        {
            currentDocument.SaveDocument(ms);
            return ms.Length;
        }
    }
}
