/*
 * Turns a path, a cancellation token and optionally the license token into an HttpRequest and
 * passes it to IHttpClientWrapper. Plain variants send directly, while each Auth variant wraps the
 * send in a delegate and goes through CallHttpMethodAuthAsync. That method refreshes the license
 * first when the user is not signed in, or after a 401 response, and then sends again. A request
 * therefore goes out at most twice, and a license that fails the version check stops it with
 * UnauthorizedAccessException.
 */
using QualeZo.Services.Api.Models;
using QualeZo.Services.License;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    public class ApiWrapper : IApiWrapper
    {
        private readonly ILicenseService licenseService;
        private readonly IHttpClientWrapper httpClientWrapper;

        public ApiWrapper(ILicenseService licenseService, IHttpClientWrapper httpClientWrapper)
        {
            this.licenseService = licenseService;
            this.httpClientWrapper = httpClientWrapper;
        }

        public Task<HttpResponseMessage> GetAsync(string path, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(path, cancellationToken);
            return httpClientWrapper.GetAsync(request);
        }

        public Task<HttpResponseMessage> GetAuthAsync(string path, CancellationToken cancellationToken)
        {
            // The token is read here, once, when the request is built, and the delegate captures
            // this request, so a refresh and retry resends the same object.
            var request = new HttpRequest(path, cancellationToken, licenseService.Token);
            Func<Task<HttpResponseMessage>> httpMethod = () => httpClientWrapper.GetAsync(request);
            return CallHttpMethodAuthAsync(httpMethod);
        }

        public Task<HttpResponseMessage> PatchAsync(string path, string content, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(path, cancellationToken);
            return httpClientWrapper.PatchAsync(request, content);
        }

        public Task<HttpResponseMessage> PatchAuthAsync(string path, string content, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(path, cancellationToken, licenseService.Token);
            Func<Task<HttpResponseMessage>> httpMethod = () => httpClientWrapper.PatchAsync(request, content);
            return CallHttpMethodAuthAsync(httpMethod);
        }

        public Task<HttpResponseMessage> PostAsync(string path, string content, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(path, cancellationToken);
            return httpClientWrapper.PostAsync(request, content);
        }
        public Task<HttpResponseMessage> PostAsync(string path, byte[] content, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(path, cancellationToken);
            return httpClientWrapper.PostAsync(request, content);
        }

        public Task<HttpResponseMessage> PostAuthAsync(string path, string content, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(path, cancellationToken, licenseService.Token);
            Func<Task<HttpResponseMessage>> httpMethod = () => httpClientWrapper.PostAsync(request, content);
            return CallHttpMethodAuthAsync(httpMethod);
        }
        public Task<HttpResponseMessage> PostAuthAsync(string path, byte[] content, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(path, cancellationToken, licenseService.Token);
            Func<Task<HttpResponseMessage>> httpMethod = () => httpClientWrapper.PostAsync(request, content);
            return CallHttpMethodAuthAsync(httpMethod);
        }

        /// <summary>
        /// Not being signed in means a refresh and then one send. Being signed in means one send,
        /// returned as is unless its status is 401, which triggers a refresh and a second send.
        /// Other failures, 403 included, reach the caller unchanged.
        /// </summary>
        private async Task<HttpResponseMessage> CallHttpMethodAuthAsync(Func<Task<HttpResponseMessage>> httpMethod)
        {
            if (!licenseService.IsSignedIn())
            {
                return await RefreshAndCallHttpMethod(httpMethod);
            }

            HttpResponseMessage response = await httpMethod.Invoke();
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return await RefreshAndCallHttpMethod(httpMethod);
            }

            return response;
        }

        private async Task<HttpResponseMessage> RefreshAndCallHttpMethod(Func<Task<HttpResponseMessage>> httpMethod)
        {
            // This uses CancellationToken.None, so cancelling the original call does not stop the
            // refresh itself.
            var licenseInfo = await licenseService.RefreshLicenseAsync(CancellationToken.None);
            // A refreshed license whose version check against "1.0" fails ends the call here
            // without sending.
            if (!licenseInfo.IsLicenseVersionValid("1.0"))
            {
                throw new UnauthorizedAccessException();
            }
            // The retry's response is returned whatever its status, so a second 401 is not retried
            // again.
            return await httpMethod.Invoke();
        }
    }
}
