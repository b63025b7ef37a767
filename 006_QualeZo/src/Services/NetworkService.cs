/*
 * Reports internet access by sending GET requests in turn to a fixed list of public sites,
 * returning true on the first success status code. The client timeout caps each request at one
 * second. A failed or timed-out request is swallowed and the next address is tried, and the method
 * returns false when none of them succeeds.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using QualeZo.Interfaces;

namespace QualeZo.Services
{
    public class NetworkService : INetworkService
    {
        /// <summary>
        /// Per-request limit in milliseconds, applied through HttpClient.Timeout.
        /// </summary>
        private static readonly int maxTimeoutMs = 1000;

        private static readonly string[] addressList = new[]
        {
            "https://www.google.com",
            "https://www.aparat.com",
            "https://www.baidu.com"
        };

        public async Task<bool> HasInternetAccess()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromMilliseconds(maxTimeoutMs);
                    foreach (var address in addressList)
                    {
                        try
                        {
                            var response = await client.GetAsync(address);
                            if (response.IsSuccessStatusCode)
                            {
                                return true;
                            }
                        }
                        catch
                        {
                            // Ignore exceptions for each address and continue checking others.
                        }
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
