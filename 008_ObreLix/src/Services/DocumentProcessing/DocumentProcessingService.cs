using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models.Documents;
using QualeZo.Models.OCR;
using ObreLix.Builders;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.Exceptions;
using ObreLix.Models.Settings.OCR;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.Services.OCR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Services.DocumentProcessing
{
    public class DocumentProcessingService : IDocumentProcessingService
    {
        private readonly IDocumentStorage documentStorage;
        private readonly IOcrProvider ocrProvider;
        private readonly IIndexBuilder indexBuilder;
        private readonly ILogger logger;
        /// <summary>
        /// HResult that marks input as not a valid PDF; ProcessDocuments rethrows exceptions
        /// carrying it as InputPDFNotValidException.
        /// </summary>
        private readonly int Error_InputDataNotValidPDF = -2147024809;

        public DocumentProcessingService(IDocumentStorage _documentStorage, IIndexBuilder _indexBuilder, ILogger _logger, IOcrProvider _ocrProvider)
        {
            documentStorage = _documentStorage;
            indexBuilder = _indexBuilder;
            logger = _logger;
            ocrProvider = _ocrProvider;
        }

        /// <inheritdoc />
        public async Task<IEnumerable<IPribevioDocument>> ProcessDocuments(IEnumerable<IPribevioDocument> documents, bool runOcr,
            CancellationToken cancellationToken)
        {
            // Null entries are skipped, but the original sequence, nulls included, is what gets
            // returned.
            var filteredDocs = documents.Where(d => d != null);
            try
            {
                // Documents are processed one at a time, so the first failure stops the rest and
                // earlier documents stay saved.
                foreach (var document in filteredDocs)
                {
                    await ProcessDocument(document, runOcr, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation and OCR failures propagate unchanged so callers can tell them apart
                // from other errors.
                throw;
            }
            catch (OCRFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Only the not-a-PDF HResult is translated; every other exception is rethrown as
                // is.
                if (e.HResult == Error_InputDataNotValidPDF) throw new InputPDFNotValidException(Properties.Resources.Error_InvalidPDF, e);
                else throw;
            }

            // The same document objects are returned, now carrying Indexes and OcrType set in
            // place.
            return documents;
        }

        /// <summary>
        /// Helper function to index documents based on whether we want to run OCR or not
        /// </summary>
        /// <param name="document">Document to index</param>
        /// <param name="runOcr">Flag that tells whether OCR should be ran or not</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        private async Task<IPribevioDocument> ProcessDocument(IPribevioDocument document, bool runOcr, CancellationToken cancellationToken)
        {
            if (runOcr)
            {
                var ocrResponse = await OcrDocument(document, cancellationToken);

                // Ocr failed.
                if (!ocrResponse.Success)
                {
                    throw new OCRFailedException(ocrResponse.ResponseMessage);
                }

                // Rotations must be applied and persisted before indexing, so indexing sees the
                // pages as the OCR service read them.
                document.OcrType = ocrProvider.OcrType;
                this.UpdateDocumentPageRotations(document as PRIBEVIODocument, ocrResponse);
                await documentStorage.UpdatePageRotationsInDocumentMetadata(document);
                // The OCR overload indexes from the OCR page data rather than the PDF's own text
                // layer.
                document.Indexes = await this.IndexDocument(document as PRIBEVIODocument, ocrResponse, cancellationToken);
            }
            else
            {
                document.Indexes = await this.IndexDocument(document as PRIBEVIODocument, cancellationToken);
                // Marks the document as not OCRed so later loads request the non-OCR variant.
                document.OcrType = OcrType.None;
            }

            // Assumes indexing never yields null Indexes; both IndexDocument overloads return an
            // empty collection instead.
            this.logger?.Log(new LogEntry(LoggingEventType.Information, $"Number of amount indexes is {document.Indexes.AmountIndex.Index.Count}"));

            // Saving happens only after indexing succeeds; an exception above leaves this document
            // unsaved.
            await documentStorage.SaveIndexedDocument(document as PRIBEVIODocument);
            return document;
        }

        /// <summary>
        /// Updates the actual rotation of all pages in the document.
        /// </summary>
        /// <param name="document">Document for which to update the page rotations</param>
        /// <param name="ocrResponse">OCR response containing the angles to be updated</param>
        private void UpdateDocumentPageRotations(PRIBEVIODocument document, OCRResponse ocrResponse)
        {
            foreach (var azurePage in ocrResponse.AzurePages[document])
            {
                // A page with no reported angle is treated as 0 degrees.
                document.GetPageRotation(azurePage.PageNumber).ActualRotation = (double)(azurePage.Angle ?? 0);
            }
        }

        /// <inheritdoc />
        public async Task<IPribevioDocument> GetOrCreateDocument(VersionDocument versionDocument, bool runOcr, CancellationToken cancellationToken)
        {
            // Storage calls run on the thread pool so a UI caller is not blocked.
            return await Task.Run(async () =>
            {

                // The OCR type selects which stored variant of the document is loaded or imported.
                var ocrType = this.GetOcrTypeFromService(runOcr);

                /*
               * Create a new document if it is newly added to list
               */
                if (string.IsNullOrEmpty(versionDocument.DocumentId))
                {
                    return await this.ImportDocument(versionDocument.Path, cancellationToken, ocrType);
                }
                // A document with an id is loaded from storage and never re-imported from its
                // path.
                return await documentStorage.GetDocumentById(versionDocument.DocumentId, ocrType);
            }, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<bool> AnyDocumentRequiresOCR(IEnumerable<IPribevioDocument> documents,
            CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                // The filter is reassigned to the parameter, so both the loop and Any below skip
                // nulls.
                documents = documents.Where(d => d != null);
                foreach (var document in documents)
                {
                    // Only text-less PRIBEVIODocuments get the flag set; an existing true flag on any
                    // document is kept and still counts.
                    if (document is PRIBEVIODocument pribevioDocument && pribevioDocument.IsDocumentWithoutText())
                    {
                        document.RequireOCR = true;
                    }
                }

                // The filtered sequence is enumerated a second time here.
                return documents.Any(d => d.RequireOCR);
            }, cancellationToken);
        }

        /// <summary>
        /// Rotates a document page to the specified angle in place and updates the document's FilePath.
        /// Relies on the DocumentProcessor from QualeZo to rotate the document page.
        /// </summary>
        /// <param name="document">The document to be rotated.</param>
        /// <param name="pageNumber">The number of the page to be rotated.</param>
        /// <param name="angle">The angle to which the page is going to be rotated.</param>
        /// <returns>True if rotate succeeded, else false.</returns>
        public Task<bool> TryRotateDocumentPage(IPribevioDocument document, int pageNumber, int angle)
        {
            try
            {
                // Disposing the processor after saving releases the file; a null document or
                // processor falls through to false.
                using (var fileProcessor = document?.GetDocumentProcessor())
                {
                    var page = fileProcessor?.GetPage(pageNumber);
                    if (page != null)
                    {
                        // The angle is added to the current rotation, not assigned; rotating by 90
                        // twice yields 180 more than the start.
                        page.Rotate += angle;
                        // The page change is written back over the document's own file path.
                        fileProcessor.SaveDocument(document.FilePath);
                        return Task.FromResult(true);
                    }
                }
            }
            catch (Exception e)
            {
                this.logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of $TryRotateDocumentPage",e));
                // The error is logged and rethrown, so false is only returned when the page is not
                // found.
                throw;
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Imports document file into the project. If the document has not been stored previously, generates the PribevioDocument model.
        /// </summary>
        /// <param name="documentPath">Document file path</param>
        /// <param name="cancellationToken">Task cancellation token</param>
        /// <param name="ocrType">OCRType</param>
        /// <returns>PRIBEVIO Document object</returns>
        private async Task<IPribevioDocument> ImportDocument(string documentPath, CancellationToken cancellationToken, OcrType ocrType)
        {
            return await Task.Run(async () =>
            {
                // An already stored document for this path and OCR type is reused; one is created
                // only when none exists.
                var importedDocument = await documentStorage.GetDocument(documentPath, ocrType);

                //Create document
                if (importedDocument == null)
                    importedDocument = await documentStorage.CreateDocument(documentPath);

                return importedDocument;

            }, cancellationToken);

        }

        /// <summary>
        /// OCRs a document and returns the response.
        /// </summary>
        /// <param name="document">Document to be ocred.</param>
        /// <param name="cancellationToken">Task cancellation token</param>
        /// <returns>OCR Response.</returns>
        private async Task<OCRResponse> OcrDocument(IPribevioDocument document, CancellationToken cancellationToken)
        {
            // OCR runs on a one-item list, so the response's page map is keyed by this document.
            return await Task.Run(async () => await ocrProvider.Service.RunOCR(new List<PRIBEVIODocument>() { document as PRIBEVIODocument }, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Indexes a document and returns the indexing result.
        /// </summary>
        /// <param name="document">PRIBEVIODocument to be indexed.</param>
        /// <param name="cancellationToken">Task cancellation token</param>
        /// <returns>Index collection containing the indexed data found in the document</returns>
        private async Task<IndexCollection> IndexDocument(PRIBEVIODocument document, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var multiIndexCollection = indexBuilder.IndexDocument(document, CultureInfo.CurrentCulture, CultureInfo.CurrentCulture, cancellationToken, null);
                // A missing collection or missing entry for this document yields an empty
                // IndexCollection, never null.
                return multiIndexCollection == null ? new IndexCollection() : multiIndexCollection[document] ?? new IndexCollection();
            }, cancellationToken);
        }

        /// <summary>
        /// Indexes the document and returns the indexing result.
        /// </summary>
        /// <param name="document">Document to be indexed.</param>
        /// <param name="ocrResponse">OCR response.</param>
        /// <param name="cancellationToken">Task cancellation token</param>
        /// <returns>Index collection containing the indexed data found in the document</returns>
        private async Task<IndexCollection> IndexDocument(PRIBEVIODocument document, OCRResponse ocrResponse, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                var multiIndexCollection = indexBuilder.IndexDocument(
                    document, 
                    ocrResponse.AzurePages[document], 
                    ocrProvider.Settings is DocumentIntelligenceOcrSettings, 
                    CultureInfo.CurrentCulture, 
                    CultureInfo.CurrentCulture, 
                    cancellationToken);
                // Same null fallback as the non-OCR overload.
                return     multiIndexCollection == null ? new IndexCollection() : multiIndexCollection[document] ?? new IndexCollection();
            }, cancellationToken);
        }

        /// <summary>
        /// Returns the type of OCR that should be performed based on the RunOcr value.
        /// </summary>
        /// <param name="runOcr">RunOcr value.</param>
        /// <returns>The type of OCR that should be performed.</returns>
        private OcrType GetOcrTypeFromService(bool runOcr)
        {
            return !runOcr ? OcrType.None : ocrProvider.OcrType;
        }

    }
}
