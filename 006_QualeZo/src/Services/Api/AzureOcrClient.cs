/*
 * Runs OCR through the Azure Read API in two phases. SubmitDocument posts the raw document and
 * returns the operation URL from the Operation-Location header. RequestText then polls that URL
 * once a second until the job leaves the running or not-started state. PerformOCRRequest drives
 * both steps and turns every outcome into an OCRRequestResult carrying either the raw JSON or a
 * localized error. SubmitDocument lets rate-limit, HTTP and authorization exceptions escape so
 * they can be mapped, other failures in either step come back as null, and the derived client
 * reuses the protected endpoint, key, token and logger.
 */
using QualeZo.Models.OCR;
using QualeZo.Resources;
using QualeZo.Utils;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;


namespace QualeZo.Services.Api
{
    public class AzureOcrClient : AzureOcrClientBase
    {
        /// <summary>
        /// Header under which the key is sent on every request, both here and in the derived
        /// client.
        /// </summary>
        protected readonly string requestHeader_SubscriptionKey = "Ocp-Apim-Subscription-Key";

        /// <summary>
        /// Switches SubmitDocument to the v3.2 preview route.
        /// </summary>
        private readonly bool previewOCR;
        protected readonly string apiEndpoint;
        protected readonly string apiKey;
        protected readonly CancellationToken cancellationToken;
        protected readonly ILog logger;

        /// <summary>
        /// Setting ServicePointManager.SecurityProtocol changes the TLS setting for the whole
        /// process, not just this client, and it is applied again on each construction.
        /// </summary>
        public AzureOcrClient(string _endpoint, string _key, bool _previewOCR, CancellationToken _cancellationToken)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            apiEndpoint = _endpoint;
            apiKey = _key;
            previewOCR = _previewOCR;
            cancellationToken = _cancellationToken;
            // The logger is captured once here; all calls use null-conditional access, so a null
            // logger only suppresses logging.
            logger = CoreGlobals.Logger;
        }

        public async override Task<OCRRequestResult> PerformOCRRequest(byte[] rawDocument)
        {
            try
            {
                // The endpoint is checked before any network work, so an http endpoint gets its
                // own error without a request being made.
                if (UriUtils.ApiEndpointIsSecure(apiEndpoint) == false)
                {
                    return new OCRRequestResult() { Error = CoreResources.OCR_EndpointOnHttpNotAllowed };
                }

                string requestUrl = await SubmitDocument(rawDocument).ConfigureAwait(false);

                // SubmitDocument returns null for many different failures, and all of them are
                // reported to the user as a failed OCR request.
                if (requestUrl != null)
                {
                    JToken rawResults = await RequestText(requestUrl).ConfigureAwait(false);

                    // Only the exact status "succeeded" counts; a "failed" job, or a null from
                    // RequestText after an error, a cancellation or a non-200 poll, goes to
                    // GetMessageAboutFailedOCR.
                    if (rawResults != null && (string)rawResults["status"] == "succeeded")
                    {
                        return new OCRRequestResult()
                        {
                            RawResults = rawResults
                        };
                    }
                    else
                    {
                        return new OCRRequestResult()
                        {
                            Error = GetMessageAboutFailedOCR(rawResults)
                        };
                    }
                }
                else
                {
                    return new OCRRequestResult()
                    {
                        Error = CoreResources.OCR_Failed
                    };
                }
            }
            catch (TooManyRequestsException tooManyRequestException)
            {
                // Raised only by the v3.1 retry in SubmitDocument when it is answered with 429.
                logger?.Error("PerformOCRRequest Too Many Request Error - " + tooManyRequestException);

                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_PrivateUsageLimitReached
                };
            }
            catch (HttpRequestException httpRequestException)
            {
                // Comes from the submission step; polling errors never reach here because
                // RequestText catches every exception.
                logger?.Error("PerformOCRRequest HTTP Error - " + httpRequestException);

                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_EndpointUnreachable
                };
            }
            catch (UnauthorizedAccessException authorizationException)
            {
                // Raised when the submission's reason phrase is PermissionDenied.
                logger?.Error("PerformOCRRequest Authorization Error - " + authorizationException);

                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_IncorrectAzureKey
                };
            }
            catch (OutOfMemoryException)
            {
                // Rethrown so out-of-memory is never reported as an ordinary OCR failure.
                throw;
            }
            catch (Exception ex)
            {
                logger?.Error("PerformOCRRequest" + ex);

                return new OCRRequestResult()
                {
                    Error = CoreResources.OCR_Failed
                };
            }
        }

        /// <summary>
        /// Polls the operation URL with the subscription key until the job reaches a final status
        /// and returns the parsed JSON, or null on any non-200 response or exception. The loop ends
        /// only on a status other than running or notStarted, an error, or cancellation.
        /// </summary>
        private async Task<JToken> RequestText(string requestUrl)
        {
            try
            {
                using (HttpClient client = new DefaultCredentialsHttpClient()) // Keep default windows credentials for when apim authentication is enabled.
                {
                    client.DefaultRequestHeaders.Add(requestHeader_SubscriptionKey, apiKey);

                    while (true)
                    {
                        // The wait comes before each GET, so even a finished job takes at least
                        // one second. Cancelling the token throws here or in GetAsync, and the
                        // outer catch then returns null.
                        await Task.Delay(1000, cancellationToken);
                        HttpResponseMessage response = await client.GetAsync(requestUrl, cancellationToken).ConfigureAwait(false);
                        string contentString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            CoreGlobals.Logger?.Error($"Azure error during RequestText, with response: {response.StatusCode} message: {contentString}");
                            return null;
                        }

                        var jsonContent = JToken.Parse(contentString);

                        // A body without a status field throws on ToString, which the catch below
                        // also turns into null.
                        string status = jsonContent["status"].ToString();

                        if (status == "running" || status == "notStarted")
                        {
                            continue;
                        }
                        return jsonContent; //Status is Succeeded or Failed
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Sends the OCR request. Returns an string that is used in the next request to get the text from the Azure OCR Service
        private async Task<string> SubmitDocument(byte[] byteData)
        {
            // Declared outside the try so the finally block can dispose whichever content object
            // is current, including the replacement built for the retry.
            ByteArrayContent content = null;
            try
            {
                content = new ByteArrayContent(byteData);
                using (HttpClient client = new DefaultCredentialsHttpClient()) // Keep default windows credentials for when apim authentication is enabled.
                {
                    // The one-hour timeout applies to each post on this client, including the
                    // retry.
                    client.Timeout = new TimeSpan(hours: 1, minutes: 0, seconds: 0);
                    client.DefaultRequestHeaders.Add(requestHeader_SubscriptionKey, apiKey);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    // The default route is v3.2 with natural reading order and the latest model;
                    // previewOCR swaps in the preview route, which drops the model-version
                    // parameter.
                    string requestUrl = apiEndpoint + "/vision/v3.2/read/analyze?readingOrder=natural&model-version=latest";
                    if (previewOCR)
                    {
                        requestUrl = apiEndpoint + "/vision/v3.2-preview.2/read/analyze?readingOrder=natural";
                    }
                    // Checked after the URL is built but before anything is sent.
                    if (!UriUtils.ApiEndpointIsSecure(apiEndpoint))
                    {
                        logger?.Error("OCR endpoint does not start with 'https://', please update your endpoint");
                        return null;
                    }

                    HttpResponseMessage response = await client.PostAsync(requestUrl, content, cancellationToken).ConfigureAwait(false);

                    // Authorization failure is detected by reason phrase rather than by status
                    // code. The check comes before the status test, so it throws instead of
                    // leading to a retry.
                    if (response.ReasonPhrase == "PermissionDenied")
                    {
                        throw new UnauthorizedAccessException();
                    }

                    // Any status other than 202 Accepted triggers one retry against the v3.1 route
                    // without query parameters, using fresh content from the same bytes. Example:
                    // a 404 from v3.2 followed by 202 from v3.1 continues below, while a second
                    // non-202 returns null.
                    if (response.StatusCode != HttpStatusCode.Accepted)
                    {
                        logger?.Error("Error with 3.2 api: " + response);
                        try
                        {
                            content.Dispose();
                        }
                        catch (Exception)
                        {
                            // The network connection ended unexpectedly.
                        }

                        content = new ByteArrayContent(byteData);
                        requestUrl = apiEndpoint + "/vision/v3.1/read/analyze"; //Version 3.1
                        response = await client.PostAsync(requestUrl, content, cancellationToken).ConfigureAwait(false);
                        // Rate limiting is recognised only on the retry; a 429 from the first post
                        // just leads to the retry.
                        if (response.StatusCode == (HttpStatusCode) 429) //Too many requests are made
                        {
                            throw new TooManyRequestsException();
                        }

                        if (response.StatusCode != HttpStatusCode.Accepted)
                        {
                            logger?.Error("SubmitDocument: Doccument not accepted: " + response);
                            return null;
                        }
                    }

                    // The body is read but not used; the operation URL comes from the response
                    // header.
                    await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Without an Operation-Location header the method falls through to the null
                    // return at the end.
                    if (response.Headers.TryGetValues("Operation-Location", out var values) && values != null)
                    {
                        var url = values.First();
                        // An http operation URL is rewritten to https so that the polling step
                        // also runs over https.
                        if (url != null && !url.StartsWith("https://"))
                        {
                            url = url.Replace("http://", "https://");
                        }
                        return url;
                    }
                }
            }
            catch (TooManyRequestsException)
            {
                // These three exception types are rethrown so PerformOCRRequest can map each one
                // to a specific message.
                throw;
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (TaskCanceledException)
            {
                //this exception is expected to be thrown on OCR cancellation
                //nothing to do besides handling it (preventing the exception from going any further)
            }
            catch (Exception ex)
            {
                // Other failures are logged and end in the null return below.
                logger?.Error("SubmitDocument", ex);
            }
            finally
            {
                try
                {
                    // Disposal errors are swallowed so they cannot replace the method's result or
                    // its exception.
                    content?.Dispose();
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Turns a failed or missing poll result into a user message. Null gives the generic
        /// failure, and InvalidImageDimension gives the out-of-range message. Any other code is
        /// logged and appended in brackets, so errorCode "X" gives OCR_Failed followed by " [X]",
        /// and a missing code gives " []".
        /// </summary>
        private string GetMessageAboutFailedOCR(JToken jsonResponse)
        {
            if (jsonResponse == null)
            {
                return CoreResources.OCR_Failed;
            }

            var errorCode = (string)jsonResponse["errorCode"];

            if (errorCode == "InvalidImageDimension")
            {
                return CoreResources.OCR_InputPDFOutOfRange;
            }

            logger?.Error("MessageAboutFailedOCR: " + jsonResponse.ToString());

            return CoreResources.OCR_Failed + " [" + errorCode + "]";
        }
    }
}
