using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.AzureDocumentIntelligence.Models;
using IxdeLia.AzureDocumentIntelligence.Models.Exceptions;
using Newtonsoft.Json.Linq;

namespace IxdeLia.AzureDocumentIntelligence.Services
{    
    /// <summary>
    /// Posts raw bytes to the model's analyze endpoint, then polls the returned operation URL until the
    /// analysis leaves the running states.
    /// </summary>
    public class FormRecognizerJsonClient
    {
        private readonly HttpClient httpClient;
        private readonly CancellationToken cancellationToken;

        public FormRecognizerJsonClient(HttpClient httpClient, CancellationToken cancellationToken)
        {
            this.httpClient = httpClient;
            this.cancellationToken = cancellationToken;
        }

        public async Task<JToken> GetReadAnalyzeResults(byte[] byteData, ExtractModel model)
        {
            // Rejects null and zero-length input before any request is made.
            if (byteData == null || byteData?.Length == 0)
            {
                throw new ArgumentException("byteData is null or empty.");
            }

            // The base address must be HTTPS; relative request paths are resolved against it.
            if (httpClient.BaseAddress?.Scheme != Uri.UriSchemeHttps)
            {
                throw new FormatException("AbsolutePath is not secured with HTTPS.");
            }

            string resultURL = null;

            // Every model with a model id sends a request; None leaves resultURL null and reaches
            // the exception below.
            if (model != ExtractModel.None)
            {
                resultURL = await SendDocumentsForTextAnalyzed(byteData, model.GetStringValue());
            }

            if (string.IsNullOrEmpty(resultURL))
            {
                throw new InvalidOperationException("Unhandlled Exception throw in SendDocumentsForTextAnalyzed. the resultURL is null.");
            }

            JToken resultJObject = await ReadResult(resultURL).ConfigureAwait(false);
            // A finished status other than succeeded, such as failed, ends here as an exception
            // instead of returning the error JSON.
            if (resultJObject != null && (string)resultJObject["status"] == "succeeded")
            {
                return resultJObject;
            }
            else
            {
                throw new InvalidOperationException("OCR Failed in ReadResult");
            }
        }

        private async Task<string> SendDocumentsForTextAnalyzed(byte[] byteData, string modelId)
        {
            using var content = new ByteArrayContent(byteData);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            try
            {
                var response = await httpClient.PostAsync(string.Format(Constants.AzureServiceURL, modelId), content, cancellationToken).ConfigureAwait(false);
                // The service answers 202 Accepted and gives the result location in a header, not
                // in the body.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return await GetOperationLocation(response).ConfigureAwait(false);
                }
                else if (response.StatusCode == (HttpStatusCode)AdditionalStatusCode.TooManyRequests)
                {
                    throw new TooManyRequestsException();
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new System.UnauthorizedAccessException($"The request failed with: {response.StatusCode} status code in:{nameof(SendDocumentsForTextAnalyzed)}");
                }

                throw new HttpRequestException($"The request failed with: {response.StatusCode} status code in:{nameof(SendDocumentsForTextAnalyzed)}");
            }
            catch (TaskCanceledException e) when (!cancellationToken.IsCancellationRequested)
            {
                // The HttpClient timeout ends here; a cancellation by the caller goes up as it is.
                throw new TimeoutException($"The request timed out in:{nameof(SendDocumentsForTextAnalyzed)}", e);
            }
        }

        private async Task<string> GetOperationLocation(HttpResponseMessage response)
        {
            // The body is read and discarded; only the headers matter.
            await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.Headers.TryGetValues("Operation-Location", out var enumerator) && enumerator != null)
            {
                var resultURL = enumerator.FirstOrDefault();
                if (!string.IsNullOrEmpty(resultURL))
                {
                    if (httpClient.BaseAddress?.Scheme != Uri.UriSchemeHttps)
                    {
                        resultURL = resultURL.Replace("http://", "https://");
                    }
                    return resultURL;
                }
            }
            // Thrown when the header is missing or holds only empty values.
            throw new InvalidOperationException("Operation-Location not found in  SendDocumentsForTextAnalyzed");
        }

        /// <summary>
        /// Returns the last parsed response whatever its final status; the caller checks for
        /// success.
        /// </summary>
        private async Task<JToken> ReadResult(string url)
        {
            string status;
            JToken resultJObject;
            do
            {
                // this is a polling mechanism, we check every second if the result is available.
                await Task.Delay(1000, cancellationToken);
                var response = await httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new HttpRequestException(responseString);
                }

                // Any status other than running or notStarted, including a missing one, ends the
                // loop.
                resultJObject = JToken.Parse(responseString);

                status = resultJObject["status"]?.ToString();
            }
            while (status == "running" || status == "notStarted");

            return resultJObject;
        }
    }
}
