/*
 * Holds documents in a shared wait list until each can be read from the file system or has waited
 * longer than a timeout, then hands them in batches to the updateDocuments callback.
 * WaitForDocuments stamps each new entry with the current UTC time and starts a background polling
 * loop. The loop wakes every check interval, collects ready or timed-out entries under the list's
 * lock, removes them and passes them on, and ends once the list is empty or cancellation is
 * requested. RemoveDocumentsFromWaitList and UpdateDocumentsInWaitList edit the same list under
 * the same lock; an update replaces a waiting entry and restarts its timeout.
 */
using IxdeLia.Domain.Models.Documents;
using QualeZo.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Storage
{
    public class DocumentAwaiter<TDocument> where TDocument : Document
    {

        private readonly ILog logger;
        /// <summary>
        /// Receives each batch of released documents; it is invoked while the wait-list lock is
        /// held.
        /// </summary>
        private readonly Action<List<TDocument>> updateDocuments;
        /// <summary>
        /// Rebuilds a document from its metadata when a waiting entry is updated.
        /// </summary>
        private readonly Func<DocumentMetadataDao, TDocument> createDocumentFromDao;
        /// <summary>
        /// Defaults of 5 seconds and 2 hours apply unless the second constructor overrides both.
        /// </summary>
        private readonly TimeSpan documentCheckInterval = TimeSpan.FromSeconds(5);
        private readonly TimeSpan documentWaitTimeout = TimeSpan.FromHours(2);
        

        /// <summary>
        /// Shared by the caller threads and the polling loop, so every read and write locks on this
        /// list.
        /// </summary>
        private readonly List<DocumentTimePair> documentsWaitList = new List<DocumentTimePair>();

        public DocumentAwaiter(ILog logger, Action<List<TDocument>> updateDocuments, Func<DocumentMetadataDao, TDocument> createDocumentFromDao)
        {
            this.updateDocuments = updateDocuments;
            this.createDocumentFromDao = createDocumentFromDao;
            this.logger = logger;
        }

        /// <summary>
        /// The addDocumentsToMemory argument becomes the updateDocuments callback.
        /// </summary>
        public DocumentAwaiter(ILog logger, Action<List<TDocument>> addDocumentsToMemory, Func<DocumentMetadataDao, TDocument> createDocumentFromDao, TimeSpan documentCheckInterval, TimeSpan documentWaitTimeout)
            : this(logger, addDocumentsToMemory, createDocumentFromDao)
        {
            this.documentCheckInterval = documentCheckInterval;
            this.documentWaitTimeout = documentWaitTimeout;
        }


        public void WaitForDocuments(List<TDocument> documentsToWait, CancellationToken cancellationToken)
        {
            // One timestamp for the whole batch, so documents added together also time out
            // together.
            var importTime = DateTime.UtcNow;

            lock (documentsWaitList)
            {
                documentsWaitList.AddRange(documentsToWait.Select(doc => new DocumentTimePair(doc, importTime)));

                if (documentsWaitList.Any())
                {
                    // The task is not awaited, so its failures are handled inside
                    // WaitForDocumentsAsync; each call that leaves the list non-empty starts a
                    // loop.
                    Task.Run(() => WaitForDocumentsAsync(cancellationToken));
                }
            }
        }
        
        public void RemoveDocumentsFromWaitList(List<Guid> documentIdsToDelete)
        {
            lock (documentsWaitList)
            {
                foreach (var documentToDeleteId in documentIdsToDelete)
                {
                    // Ids not in the list are ignored, and every entry with a matching Guid is
                    // removed.
                    documentsWaitList.RemoveAll(d => d.Document.Guid == documentToDeleteId);
                }
            }
        }

        public void UpdateDocumentsInWaitList(List<DocumentMetadataDao> documentsToUpdate)
        {
            lock (documentsWaitList)
            {
                foreach (var documentToUpdate in documentsToUpdate)
                {
                    // Only documents already waiting are replaced; updates for other ids are
                    // ignored.
                    if (documentsWaitList.Any(d => d.Document.Guid == documentToUpdate.Id))
                    {
                        documentsWaitList.RemoveAll(d => d.Document.Guid == documentToUpdate.Id);

                        var doc = createDocumentFromDao(documentToUpdate);
                        // A fresh timestamp restarts the timeout: a document that had waited 1 h
                        // 50 min gets another full 2 hours.
                        documentsWaitList.Add(new DocumentTimePair(doc, DateTime.UtcNow));
                    }
                }
            }
        }

        private async Task WaitForDocumentsAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (true)
                {
                    // Perform initial wait before checking documents
                    await Task.Delay(documentCheckInterval, cancellationToken);

                    lock (documentsWaitList)
                    {
                        var docsToAdd = new List<TDocument>();
                        var checkStartTime = DateTime.UtcNow;
                        foreach (var docWithStartTime in documentsWaitList)
                        {
                            var doc = docWithStartTime.Document;
                            // With a 2-hour timeout, an entry added 2 h 1 s before this check is
                            // released even if the file still can't be read.
                            var waitTimeElapsed = checkStartTime - docWithStartTime.ImportTime > documentWaitTimeout;
                            
                            if (doc.DocumentExistsInFileSystemAndCanBeRead() || waitTimeElapsed)
                            {
                                docsToAdd.Add(doc);
                            }
                        }

                        if (docsToAdd.Any())
                        {
                            foreach (var documentToAdd in docsToAdd)
                            {
                                // Removal runs after the foreach finishes, since changing the list
                                // while enumerating it would throw.
                                documentsWaitList.RemoveAll(x => x.Document == documentToAdd);
                            }

                            updateDocuments(docsToAdd);
                        }

                        // Don't delay again if we've just finished
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        // If there are no documents left to wait for, stop the loop
                        if (!documentsWaitList.Any())
                            return;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // ignore
            }
            catch (Exception e)
            {
                // The loop ends here, and entries still listed wait until a later WaitForDocuments
                // call starts a new loop.
                logger.Error(nameof(WaitForDocuments), e);
            }
        }

        /// <summary>
        /// Pairs a document with the moment its current wait began.
        /// </summary>
        private sealed class DocumentTimePair
        {
            public TDocument Document { get; }
            public DateTime ImportTime { get; }

            public DocumentTimePair(TDocument document, DateTime importTime)
            {
                Document = document;
                ImportTime = importTime;
            }
        }
    }
}
