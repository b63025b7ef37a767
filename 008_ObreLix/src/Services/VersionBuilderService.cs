/*
 * Builds a new project version from one or two input documents: a required first (cy) document and
 * an optional second (py) one. CreateVersion validates the input and initializes the project when
 * a project name is given. It then calls GetOrProcessDocuments, which loads the documents, decides
 * whether OCR must run (asking the user when needed) and processes only what still lacks usable
 * indexes. The resulting pair goes to the project's version service, and a new project also gets a
 * thumbnail from the first document. Failures roll back through HandleException, and every exit
 * clears the stored PDF passwords.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Exceptions;
using ObreLix.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObreLix.Services.DocumentProcessing;
using ObreLix.Services.OCR;

namespace ObreLix.Services
{
    /// <summary>
    /// Holds no state besides the injected services; each CreateVersion call works on whatever
    /// projectService.GetCurrentProject returns at that moment.
    /// </summary>
    public class VersionBuilderService : IVersionBuilderService
    {
        private readonly IProjectService projectService;
        private readonly IDocumentProcessingService documentProcessingService;
        private readonly IThumbnailService thumbnailService;
        private readonly IWindowService windowService;
        /// <summary>
        /// Calls on this logger go through null-conditional access, as do calls on logger.
        /// </summary>
        private readonly IFSSMetricLogger pribevioMetricLogger;
        private readonly ILogger logger;
        private readonly IOcrProvider ocrProvider;
        private readonly IPdfPasswordService pdfPasswordService;

        public VersionBuilderService(
            IProjectService _projectService,
            IDocumentProcessingService _documentProcessingService,
            IThumbnailService _thumbnailService,
            IFSSMetricLogger _pribevioMetricLogger,
            ILogger _logger,
            IWindowService _windowService,
            IOcrProvider _ocrProvider,
            IPdfPasswordService _pdfPasswordService)
        {
            projectService = _projectService;
            documentProcessingService = _documentProcessingService;
            thumbnailService = _thumbnailService;
            pribevioMetricLogger = _pribevioMetricLogger;
            logger = _logger;
            windowService = _windowService;
            ocrProvider = _ocrProvider;
            pdfPasswordService = _pdfPasswordService;
        }


        /// <summary>
        /// Returns true on success, and false when validation or OCR fails. Cancellation, invalid
        /// PDF input and any other exception are logged, rolled back and rethrown. A non-empty
        /// projectName marks this as the project's first version, which changes both setup and
        /// rollback.
        /// </summary>
        public async Task<bool> CreateVersion(VersionDocument[] versionDocuments, bool runOcr,
                                            CancellationTokenSource cancellationTokenSource, string projectName = null)
        {
            PRIBEVIOVersion createdVersion = null;
            try
            {
                if (!ValidateVersionDocuments(versionDocuments))
                {
                    return false;
                }

                var isFirstVersion = !string.IsNullOrEmpty(projectName);
                
                if (isFirstVersion)
                {
                    await projectService.InitProject(projectService.GetCurrentProject().Id, projectName);
                }

                var documentsResult = await GetOrProcessDocuments(versionDocuments, runOcr, cancellationTokenSource);

                createdVersion = await projectService.VersionService.TryCreateVersionAsync(
                    documentsResult.CyDocument,
                    cancellationTokenSource.Token,
                    false,
                    documentsResult.PyDocument);

                if (isFirstVersion)
                {
                    // The thumbnail is disposed when the using block ends, so
                    // UpdateProjectThumbnail must be done with it by then.
                    using (var thumbnail = thumbnailService.CreatePdfThumbnail(documentsResult.CyDocument))
                    {
                        await projectService.UpdateProjectThumbnail(projectService.GetCurrentProject().Id, thumbnail);
                    }
                }

                // Cancellation is checked only after the version and thumbnail exist, so a late
                // cancel still reaches the catch below and rolls back what was just created.
                if (cancellationTokenSource.Token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                pribevioMetricLogger?.LogNewVersion();
                return true;
            }
            catch (OperationCanceledException cancelledException)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error,
                    "Operation was canceled during execution of $CreateVersion command.", cancelledException));
                HandleException(!string.IsNullOrEmpty(projectName), createdVersion);
                throw;
            }
            catch (OCRFailedException ocrFailedException)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, ocrFailedException.Message));
                windowService.ShowOCRFailedDialog(ocrFailedException.Message);
                // This exception is not rethrown: after the dialog and the rollback, control falls
                // through to the final return false.
                HandleException(!string.IsNullOrEmpty(projectName), createdVersion);
            }
            catch (InputPDFNotValidException inputPDFNotValidException)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Input PDF is not valid.", inputPDFNotValidException));
                HandleException(!string.IsNullOrEmpty(projectName), createdVersion);
                throw;
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Fn -> $CreateVersion, ", ex));
                HandleException(!string.IsNullOrEmpty(projectName), createdVersion);
                throw;
            }
            finally
            {
                // Runs on every exit path, including the early validation return and rethrown
                // exceptions, so passwords held by pdfPasswordService are cleared after each call.
                pdfPasswordService.RemoveAllPasswords();
            }

            return false;
        }
        

        /// <summary>
        /// Loads both documents and returns them untouched when every present document already has
        /// non-empty indexes. Otherwise it processes the documents that need it. runOcr may be
        /// switched on here by the user's answer to the OCR prompt.
        /// </summary>
        private async Task<GetDocumentsResult> GetOrProcessDocuments(VersionDocument[] versionDocuments, bool runOcr,
            CancellationTokenSource cancellationTokenSource)
        {
            var (cyDocument, pyDocument) = await InitializePribevioDocuments(versionDocuments, cancellationTokenSource, runOcr);
            
            var documentRequiresOCR = await documentProcessingService.AnyDocumentRequiresOCR(new[] { cyDocument, pyDocument }, cancellationTokenSource.Token);

            // When OCR is needed but was not requested, the documents are loaded again with runOcr
            // true, before the index check and before the user is asked anything.
            if (documentRequiresOCR && !runOcr)
            {
                (cyDocument, pyDocument) = await InitializePribevioDocuments(versionDocuments, cancellationTokenSource, true);
            }

            // Example: an indexed document whose index lists contain entries returns here and
            // skips processing, while an indexed document whose lists are all empty falls through.
            if (DocumentsHaveIndexes(new List<IPribevioDocument> { cyDocument, pyDocument }))
            {
                return new GetDocumentsResult { CyDocument = cyDocument, PyDocument = pyDocument };
            }
            
            // The prompt appears only when OCR is enabled, and its answer replaces runOcr for the
            // processing below.
            if (documentRequiresOCR && !runOcr && ocrProvider.Settings.Enabled)
            {
                runOcr = windowService.ShowOCRPromptDialog();
            }

            // With OCR disabled the user is only informed. Processing still continues afterwards
            // with the current runOcr value.
            if (!ocrProvider.Settings.Enabled & documentRequiresOCR)
            {
                windowService.ShowOCRNotEnabledDialog();
            }

            var documentsToProcess = GetDocumentsToProcess(new[] { cyDocument, pyDocument }, runOcr);
            await documentProcessingService.ProcessDocuments(documentsToProcess, runOcr, cancellationTokenSource.Token);
            
            return new GetDocumentsResult { CyDocument = cyDocument, PyDocument = pyDocument };
        }

        /// <summary>
        /// Returns the first document, and the second only when a non-null second entry exists.
        /// Otherwise the second slot is null, which the index check skips.
        /// </summary>
        private async Task<(IPribevioDocument, IPribevioDocument)> InitializePribevioDocuments(VersionDocument[] versionDocuments,
            CancellationTokenSource cancellationTokenSource, bool runOcr)
        {
            // Only non-null entries contribute paths, since the second slot may be null.
            pdfPasswordService.CheckPasswordRequired(versionDocuments.Where(doc => doc != null).Select(doc => doc.Path),cancellationTokenSource);

            var cyDocument = await documentProcessingService.GetOrCreateDocument(versionDocuments[0], runOcr, cancellationTokenSource.Token);

            IPribevioDocument pyDocument = null;
            if (versionDocuments.Count() > 1 && versionDocuments[1] != null)
            {
                pyDocument = await documentProcessingService.GetOrCreateDocument(versionDocuments[1], runOcr, cancellationTokenSource.Token);
            }

            return (cyDocument, pyDocument);
        }

        /// <summary>
        /// With OCR, every document is passed on. Without it, only present documents not yet
        /// indexed are passed. Example: a pair where only the second document is indexed yields
        /// just the first.
        /// </summary>
        private IEnumerable<IPribevioDocument> GetDocumentsToProcess(IEnumerable<IPribevioDocument> documents, bool runOcr)
        {
            return runOcr ? documents : documents.Where(d => d != null && !d.IsIndexed);
        }

        /// <summary>
        /// Null documents are ignored, so a missing second document does not block the early
        /// return.
        /// </summary>
        private bool DocumentsHaveIndexes(IEnumerable<IPribevioDocument> documents)
        {
            return documents
                .Where(document => document != null)
                .All(document => document.IsIndexed && IndexesNotEmpty(document.Indexes));
        }
        
        /// <summary>
        /// True when at least one of the amount, date, string or IBAN indexes has a key whose value
        /// collection is non-empty; a null collection counts as empty.
        /// </summary>
        private bool IndexesNotEmpty(IndexCollection indexes)
        {
            if (indexes == null)
            {
                return false;
            }

            return indexes.AmountIndex.Index.Any(k=>k.Value.Count > 0) ||
                   indexes.DateIndex.Index.Any(k=>k.Value.Count > 0) ||
                   indexes.StringIndex.Index.Any(k=>k.Value.Count > 0) ||
                   indexes.IbanIndex.Index.Any(k=>k.Value.Count > 0);
        }

        /// <summary>
        /// For a first version the whole current project is removed. Otherwise only the created
        /// version is removed, and only if TryCreateVersionAsync had already returned one.
        /// </summary>
        private void HandleException(bool firstVersion, PRIBEVIOVersion createdVersion)
        {
            if (firstVersion)
            {
                RemoveProject();
            }
            else
            {
                RemoveCreatedVersion(createdVersion);
            }
        }

        private void RemoveProject()
        {
            projectService.RemoveProject(projectService.GetCurrentProject().Id);
        }

        private void RemoveCreatedVersion(PRIBEVIOVersion createdVersion)
        {
            if(createdVersion != null)
                projectService.VersionService.RemoveVersion(createdVersion);
        }

        /// <summary>
        /// Accepts arrays of exactly one or two entries whose first entry is not null; the second
        /// entry may be null.
        /// </summary>
        private bool ValidateVersionDocuments(VersionDocument[] versionDocuments)
        {
            if (versionDocuments.Length > 2 || versionDocuments.Length < 1)
            {
                return false;
            }

            if(versionDocuments[0] == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Carries the loaded document pair from GetOrProcessDocuments back to CreateVersion.
        /// PyDocument is null when no second document was given.
        /// </summary>
        private struct GetDocumentsResult
        {
            public IPribevioDocument CyDocument { get; set; }
            public IPribevioDocument PyDocument { get; set; }
        }
    }
}
