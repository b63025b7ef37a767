/*
 * Runs Azure OCR over a set of documents and indexes the recognized words. RunOCR first builds an
 * Azure client for the settings' engine. Then, on a thread-pool task, OCRDocumentsMapping splits
 * the documents into request payloads; once the mapping is done, StartOCR runs. StartOCR sends the
 * payloads in parallel up to MaxParallelRequests and keeps each raw JSON answer in
 * rawResultsByRequest. It turns those answers into pages per document and indexes them with one
 * IndexController, which is then attached to every document. Cancellation is rethrown at each
 * level, while other failures are logged and end in an unsuccessful or partly filled OCRResponse.
 */
using IxdeLia.Index.Processor.Interfaces;
using QualeZo.Indexes;
using QualeZo.Models.OCR;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.AzureTools;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Models.Settings.OCR;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Services.OCR
{
    public class OcrService : IOcrService
    {
        public string OCRMessage { get; set; }
        /// <summary>
        /// Shared by the request loop and the client's HandleFinishedRequest; the waiting loop in
        /// StartOCRForMapping ends only once this list is empty.
        /// </summary>
        private readonly List<Task> runningRequests = new List<Task>();
        private AzureOcrClientBase azureOcrClient;
        /// <summary>
        /// Milliseconds: 600000 is ten minutes, the longest StartOcrAndWait blocks while waiting
        /// for the mapping to finish.
        /// </summary>
        private readonly int DOCUMENTS_MAPPING_TIMEOUT = 600000;
        private EngineType engineType;

        /// <summary>
        /// One slot per request payload, filled through HandleFinishedRequest and read by StartOCR
        /// after StartOCRForMapping returns, so those two must run in that order.
        /// </summary>
        private JToken[] rawResultsByRequest;

        private readonly IVisionOcrSettings ocrSettings;
        private readonly ILogger logger;
        private readonly IWindowService windowService;

        public OcrService(IVisionOcrSettings _ocrSettings, IWindowService _windowService, ILogger _logger)
        {

            // Sets the process-wide protocol for ServicePointManager connections, not just this
            // service's, each time an OcrService is created.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            ocrSettings = _ocrSettings;
            windowService = _windowService;
            logger = _logger;
        }

        public async Task<OCRResponse> RunOCR(
            IEnumerable<PRIBEVIODocument> documents, CancellationToken cancellationToken)
        {
            // Runs before the task starts, so the client and engineType exist before any request;
            // the client is bound to this call's token.
            SetupAzureClientAndEngineType(cancellationToken);

            OCRResponse returnValue = await Task.Run(async () =>
            {
                // The mapping gets a callback that shows messages in a dialog, plus page-count,
                // megabyte and page-dimension limits that shape how documents are split into
                // requests.
                var mapping =
                    new OCRDocumentsMapping(
                        s => windowService.ShowMessageDialog(s), ocrSettings.
                            MaxPagesPerRequest,
                            ocrSettings.MaxSizeMBPerRequest, ocrSettings.MaxPageDimensionInch
                        );

                mapping.EnqueueDocumentsForProcessing(documents);
                mapping.SignalDoneIngesting();

                var results = await StartOcrAndWait(mapping, cancellationToken);

                return results;
            }, cancellationToken);


            return returnValue;
        }

        private async Task<OCRResponse> StartOcrAndWait(OCRDocumentsMapping documentsMapping, CancellationToken cancellationToken)
        {
            OCRResponse response = new OCRResponse();
            try
            {
                if (!documentsMapping.DoneProcessing)
                {
                    // Blocks the pool thread for up to ten minutes. On timeout the response is
                    // marked Cancelled with the last OCRMessage or a default text, and no request
                    // is sent.
                    var returned = documentsMapping.DoneProcessingEvent.WaitOne(DOCUMENTS_MAPPING_TIMEOUT);

                    if (!returned)
                    {
                        response.ResponseMessage = string.IsNullOrEmpty(OCRMessage) ? "OCR did not complete." : OCRMessage;
                        response.Cancelled = true;

                        return response;
                    }
                }

                // Reached only once the mapping reports done, because StartOCR reads its binary
                // payloads and request map.
                response = await StartOCR(ocrSettings, documentsMapping, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(StartOcrAndWait)}", e));
            }

            return response;
        }

        private async Task<OCRResponse> StartOCR(IVisionOcrSettings settings, OCRDocumentsMapping documentMap, CancellationToken cancellationToken)
        {
            OCRResponse response = new OCRResponse();
            try
            {
                // Clears any message left from an earlier run.
                OCRMessage = "";
                
                // With null settings nothing is sent, and the fresh response is returned as it is.
                if (settings != null)
                {
                    response.Success =
                        await StartOCRForMapping(
                                documentMap,
                                cancellationToken)
                            .ConfigureAwait(false);
                    
                    if (!response.Success)
                    {
                        response.ResponseMessage = Properties.Resources.OCR_Failed_Message;
                        return response;
                    }

                    // The request map routes each request's raw JSON back to its documents, and
                    // engineType selects how that JSON is read.
                    Dictionary<QualeZo.Models.Document, List<IAzurePage>> resultsByDocument =
                        AzureOCRResultMapperService.GetWordsByDocumentFromAzureJson(documentMap.GetRequestMap(), rawResultsByRequest, engineType);

                    response.AzurePages = resultsByDocument;
                    // Pages are placed on the response before indexing, so an indexing failure,
                    // which IndexOCRResults logs itself, leaves them in the response.
                    IndexOCRResults(resultsByDocument, cancellationToken);
                }
            }
            catch (OperationCanceledException e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Operation cancelled -> ${nameof(StartOCR)}", e));
                throw;
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(StartOCR)}", e));
            }

            return response;
        }

        private void IndexOCRResults(Dictionary<QualeZo.Models.Document, List<IAzurePage>> resultsByDocument, CancellationToken token)
        {
            try
            {
                // The current culture is passed for both culture arguments.
                IndexController indexController = new IndexController(CultureInfo.CurrentCulture, CultureInfo.CurrentCulture);
                indexController.IndexOcrResults(
                    resultsByDocument, token);
                foreach (KeyValuePair<QualeZo.Models.Document, List<IAzurePage>> z in resultsByDocument)
                {
                    // Every key is expected to be an PRIBEVIODocument; any other type gives null here
                    // and the assignment throws, which the catch logs.
                    PRIBEVIODocument document = z.Key as PRIBEVIODocument;
                    document.IndexController = indexController;
                    // Each document gets its own index collection from the shared controller, but
                    // only after the whole batch has been indexed.
                    document.Indexes = indexController.GetIndexCollection(document, true);
                }
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(IndexOCRResults)}", e));
            }
        }

        /// <summary>
        /// Returns false when there are no request payloads or when any request left a merged
        /// result; other exceptions are logged and also return false.
        /// </summary>
        private async Task<bool> StartOCRForMapping(
            OCRDocumentsMapping mapping,
            CancellationToken cancellationToken)
        {
            try
            {
                // One byte array per OCR request; its list index doubles as the request number
                // used below.
                List<byte[]> documentsInBytes = mapping.GetDocumentsBinary();

                if (documentsInBytes == null || documentsInBytes?.Count == 0)
                {
                    return false;
                }

                var timer = new Stopwatch();
                timer.Start();

                string mergedRawResult = null;

                // Reallocated on every call, so raw results from an earlier run are dropped.
                rawResultsByRequest = new JToken[documentsInBytes.Count];

                //START REQUEST TASKS
                for (int requestNum = 0; requestNum < documentsInBytes.Count; requestNum++)
                {
                    // Each request starts at once. When MaxParallelRequests or more are in flight,
                    // the loop waits for the first to finish and hands it to the client before
                    // starting the next. With a limit of 2 and five payloads, the third request
                    // starts only after one of the first two has been handled.
                    runningRequests.Add(RequestOCRForDocuments(requestNum, mapping, documentsInBytes));

                    if (runningRequests.Count >= ocrSettings.MaxParallelRequests)
                    {
                        AzureOcrClientBase azureOcrClient = this.azureOcrClient;
                        var completedTask = await Task.WhenAny(runningRequests).ConfigureAwait(false);
                        //HANDLE FIRST FINISHED TASK TO FREE UP THREAD SPACE FOR MORE TASKS
                        azureOcrClient.HandleFinishedRequest(completedTask, rawResultsByRequest, runningRequests, ref mergedRawResult);
                        azureOcrClient = null;
                    }
                }

                //WAIT FOR RUNNING TASKS TO FINISH
                while (runningRequests.Count > 0)
                {
                    // Drains what remains after the last request has started, handling one
                    // finished task per pass until HandleFinishedRequest has emptied
                    // runningRequests.
                    AzureOcrClientBase azureOcrClient = this.azureOcrClient;
                    var completedTask = await Task.WhenAny(runningRequests).ConfigureAwait(false);
                    //HANDLE FIRST FINISHED TASK 
                    azureOcrClient.HandleFinishedRequest(completedTask, rawResultsByRequest, runningRequests, ref mergedRawResult);
                    azureOcrClient = null;
                }

                // A non-null merged result left by the handlers counts as failure. After a short
                // pause the message is cleared and false returned; a cancellation during that
                // pause throws instead.
                if (mergedRawResult != null)
                {
                    await Task.Delay(100, cancellationToken);
                    OCRMessage = "";
                    return false;
                }

                documentsInBytes = null;
                mergedRawResult = null;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(StartOCRForMapping)}", e));
                return false;
            }

            return true;
        }

        private async Task<OCRRequestResult> RequestOCRForDocuments(int index, OCRDocumentsMapping documentMapping, List<byte[]> documentsBinary)
        {
            try
            {
                byte[] request = documentsBinary[index];
                var ocrDocumentMaps = documentMapping.GetOCRDocumentMapsForRequest(index);
                OCRRequestResult ocrRequestResult =
                    await
                        azureOcrClient.
                            PerformOCRRequest(request).
                            ConfigureAwait(false);
                // The request number tells the handler which rawResultsByRequest slot this answer
                // belongs in.
                ocrRequestResult.RequestNum = index;

                return ocrRequestResult;
            }
            catch (System.OutOfMemoryException o)
            {
                // Out of memory is logged and rethrown, so it faults this task. Any other error
                // becomes a result carrying Error and the same RequestNum, so the task still
                // completes normally.
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Not enough memory to continue execution of ${nameof(RequestOCRForDocuments)}", o));
                throw;
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(RequestOCRForDocuments)}", e));
                return new OCRRequestResult
                {
                    Error = "An unknown error occurred. The OCR request could not be completed."
                    ,
                    RequestNum = index
                };
            }
        }

        private void SetupAzureClientAndEngineType(CancellationToken cancellationToken)
        {
            // Universal settings are tested first and get the non-Latin client with a coordinate
            // converter, while Vision settings get the standard client. For any other settings
            // neither branch runs, leaving azureOcrClient and engineType as they were.
            if (ocrSettings is UniversalOcrSettings)
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "OCR client: AzureNonLatinOcrClient"));
                this.azureOcrClient =
                    new AzureNonLatinOcrClient(
                        new NonLatinToVisionOcrCoordinateConverter() as INonLatinToVisionOcrCoordinateConverter,
                        ocrSettings.Endpoint,
                        ocrSettings.Key,
                        ocrSettings.PreviewVersion,
                        cancellationToken);

                // engineType is later passed to the result mapper so it reads this client's JSON
                // format.
                engineType = EngineType.AzureOCRNonLatin;
            }
            else if (ocrSettings is VisionOcrSettings)
            {
                logger?.Log(new LogEntry(LoggingEventType.Information, "OCR client: AzureOcrClient"));
                this.azureOcrClient =
                    new AzureOcrClient(
                        ocrSettings.Endpoint,
                        ocrSettings.Key,
                        ocrSettings.PreviewVersion,
                        cancellationToken);

                engineType = EngineType.AzureOCR;
            }
        }
    }
}
