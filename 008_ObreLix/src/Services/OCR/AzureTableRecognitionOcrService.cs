/*
 * Runs layout analysis on a set of document files and collects the recognised pages for each
 * document into one OCR response. RunOCR first configures the analysis client with the key,
 * endpoint and retry settings. It then reads each file, analyzes it, flags the matching document
 * and stores the mapped pages. A request failure, whether bare or wrapped in an
 * AggregateException, becomes an unsuccessful response with a message chosen by HTTP status, while
 * any other exception is logged and rethrown.
 */
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using IxdeLia.AzureDocumentIntelligence.Models;
using IxdeLia.AzureDocumentIntelligence.Services;
using ObreLix.Models.Settings.OCR;
using ObreLix.Services.Logging;
using QualeZo.Models.OCR;
using QualeZo.Services;
using Microsoft.Extensions.Options;
using ObreLix.Models;
using IxdeLia.Index.Processor.Interfaces;
using QualeZo.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace ObreLix.Services.OCR
{
    public class AzureTableRecognitionOcrService : IOcrService
    {
        private readonly IOcrSettings ocrSettings;
        private readonly IAzureDocumentAnalysisService azureClient;
        private readonly ILogger logger;
        private readonly AzureDocumentIntelligenceSettings settings;

        public AzureTableRecognitionOcrService(IOcrSettings _ocrSettings, IAzureDocumentAnalysisService _azureClient, ILogger _logger, IOptions<AzureDocumentIntelligenceSettings> _settings)
        {
            ocrSettings = _ocrSettings;
            azureClient = _azureClient;
            logger = _logger;
            settings = _settings.Value;
        }

        public async Task<OCRResponse> RunOCR(IEnumerable<PRIBEVIODocument> documents, CancellationToken cancellationToken)
        {
            try
            {
                // The client is configured on every call, before any file is read, using the
                // delay, maximum delay and retry count from the injected settings.
                azureClient.GetAzureSdkClient(ocrSettings.Key, ocrSettings.Endpoint, settings.Delay, settings.MaxDelay, settings.RetryCount);
                var response = new OCRResponse();
                // Files are processed in input order. Each is opened read-only but shared for read
                // and write, so another open handle on it does not block the read, and the stream
                // is disposed at the end of its iteration.
                foreach (var filePath in documents.Select(d => d.FilePath))
                {
                    using Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    AnalyzeResult analyzeResult = await azureClient.AnalyzeDocument(stream, ExtractModel.Layout, cancellationToken);

                    // The document is found again by its path. When two documents share a path,
                    // the first is flagged both times and its pages entry is written twice, the
                    // later write replacing the earlier one.
                    var document = documents.Where(d => d.FilePath.Equals(filePath)).First();
                    document.AzureOcrEnabled = true;
                    
                    response.Success = true;
                    response.Cancelled = false;
                    // AzurePages collects the pages of every document. With no documents, Success
                    // keeps its default value.
                    response.AzurePages ??= new Dictionary<QualeZo.Models.Document, List<IAzurePage>>();
                    response.AzurePages[document] = AzureOCRResultMapperService.MapAzureDIObjectToOCRObject(analyzeResult, document);
                    
                }

                return response;
            }
            catch (AggregateException ex) when (ex.InnerException is RequestFailedException rex)
            {
                // A RequestFailedException wrapped in an AggregateException is unwrapped so both
                // forms get the same status-based response, and pages already mapped for earlier
                // files are not returned.
                logger.Log(new LogEntry(LoggingEventType.Error, "Azure Request Failed ", ex));
                return GetOcrResponseByRequestFailedException(rex);
            }
            catch (RequestFailedException ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Azure Request Failed ", ex));
                return GetOcrResponseByRequestFailedException(ex);
            }
            catch (Exception ex)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $" + nameof(RunOCR), ex));
                // Other failures are logged and rethrown with their original stack trace.
                throw;
            }
        }
        private static OCRResponse GetOcrResponseByRequestFailedException(RequestFailedException ex)
        {
            var result = new OCRResponse { Success = false };
            // Status 0 means no HTTP response arrived, which is reported as no connection. 401 and
            // 403 share the unauthorized message, and any other status, such as 500, falls to the
            // general failure message.
            switch (ex.Status)
            {
                case 0:
                    result.ResponseMessage = Properties.Resources.OCR_NoInternetConnection_Message; break;
                case 400:
                    result.ResponseMessage = Properties.Resources.OCR_BadRequest_Message;break;
                case 401:
                    result.ResponseMessage = Properties.Resources.OCR_Unauthorized_Message;break;
                case 403:
                    result.ResponseMessage = Properties.Resources.OCR_Unauthorized_Message;break;
                default:
                    result.ResponseMessage = Properties.Resources.OCR_AppFailure_Message;break;
            }
            return result;
        }
    }
}
