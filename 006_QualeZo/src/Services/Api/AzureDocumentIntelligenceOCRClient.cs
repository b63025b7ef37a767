/*
 * Runs layout analysis on raw document bytes through an external document-intelligence service and
 * reduces the outcome to an OCRRequestResult. That result holds either the raw JSON result or an
 * error text from CoreResources. Known exception types are logged and mapped to specific messages,
 * and every other exception except OutOfMemoryException becomes the generic failure text, so
 * callers check Error instead of catching.
 */
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using Azure.Core;
using IxdeLia.AzureDocumentIntelligence.Models;
using IxdeLia.AzureDocumentIntelligence.Services;
using QualeZo.Models.OCR;
using QualeZo.Resources;
using QualeZo.Utils;
using log4net;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    public class AzureDocumentIntelligenceOCRClient : AzureOcrClientBase
    {
        protected readonly ILog logger;
        private readonly IAzureDocumentIntelligenceService service;
        public AzureDocumentIntelligenceOCRClient(string endpoint, string key, CancellationToken cancellationToken)
        {
            logger = CoreGlobals.Logger;
            // The cancellation token is handed to the service once here, so it governs every
            // request made through this instance.
            service = new AzureDocumentIntelligenceService(endpoint, key, cancellationToken);
        }

        public override async Task<OCRRequestResult> PerformOCRRequest(byte[] rawDocument)
        {
            try
            {
                var result = await service.GetAnalyzeResultsJToken(rawDocument, ExtractModel.Layout).ConfigureAwait(false);
                // Only a non-null result whose status is exactly "succeeded" counts as success,
                // and a missing result or any other status takes the error branch.
                if (result != null && (string)result["status"] == "succeeded")
                {
                    return new OCRRequestResult
                    {
                        RawResults = result
                    };
                }
                else
                {
                    // The null-conditional chain tolerates a null result or a missing
                    // error.message, in which case the text ends with " Error: " and nothing after
                    // it.
                    return new OCRRequestResult
                    {
                        Error = CoreResources.OCR_Failed + " Error: " + (string)result?["error"]?["message"]
                    };
                }
            }
            catch (FormatException e)
            {
                logger?.Error("PerformOCRRequest" + e.Message);
                return new OCRRequestResult { Error = CoreResources.OCR_EndpointOnHttpNotAllowed };
            }
            catch (IxdeLia.AzureDocumentIntelligence.Models.Exceptions.TooManyRequestsException e)
            {
                logger?.Error("PerformOCRRequest Too Many Request Error ", e);
                return new OCRRequestResult { Error = CoreResources.OCR_PrivateUsageLimitReached };
            }
            catch (UnauthorizedAccessException e)
            {
                logger?.Error("PerformOCRRequest Authorization Error", e);
                return new OCRRequestResult { Error = CoreResources.OCR_IncorrectAzureKey };
            }
            catch (HttpRequestException e)
            {
                logger?.Error("PerformOCRRequest HTTP Error", e);
                return new OCRRequestResult { Error = CoreResources.OCR_EndpointUnreachable };
            }
            catch (OutOfMemoryException)
            {
                // Need to rethrow this Exception so the caller can handle this exception.
                // If not rethrown the Exception will be caught by the last Exception handler which derives from Exception,
                // and it will not notice that this Exception was thrown.
                throw;
            }
            catch (Exception e)
            {
                // This also catches cancellation exceptions, so a cancelled request returns the
                // generic failure result rather than throwing.
                logger?.Error("PerformOCRRequest" + e);
                return new OCRRequestResult { Error = CoreResources.OCR_Failed };
            }
        }
    }
}
