/*
 * Checks internet reachability by sending GET requests to fixed sites, optionally through a proxy.
 * GetHttpResponse sends one request and reports success, the response and any exception as a
 * tuple. IsHttpResponseSuccessful reduces that tuple to a bool and disposes the response.
 * InternetAvailableAsync tries each probe in turn.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melmevo.Web
{
    public static class NetworkHelper
    { 
        /// <summary>
        /// Probed in this order; the first success ends the check, so later sites are only tried
        /// after earlier ones fail.
        /// </summary>
        internal static readonly string[] ProbeUris = new[] { "https://www.google.com", "https://www.linkedin.com/", "https://www.youtube.com/" };

        public static async Task<bool> InternetAvailableAsync(IWebProxy proxy = null)
        {
            foreach (var host in ProbeUris)
            {
                if (await IsHttpResponseSuccessful(host, proxy))
                    return true;
            }

            return false;
        }

        public static bool InternetAvailable(IWebProxy proxy = null)
        {
            // Blocks the calling thread until the async probes finish.
            return InternetAvailableAsync(proxy).GetAwaiter().GetResult();          
        }

        public async static Task<(bool, HttpResponseMessage, Exception)> GetHttpResponse(string uriString, IWebProxy proxy = null)
        {
            bool result = false;
            HttpClient httpClient = null;
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                // A new HttpClient is created and disposed on every call, with its own handler
                // only when a proxy is given.
                using (httpClient = proxy == null ? new HttpClient() : new HttpClient(new HttpClientHandler { Proxy = proxy }))
                {
                    httpResponseMessage = await httpClient.GetAsync(uriString);
                    // A non-success status gives false with the response still returned and a null
                    // exception.
                    result = httpResponseMessage.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                // Any exception from the request comes back as false, no response and the
                // exception; nothing is thrown to the caller.
                return (false, null, e);
            }

            // The response outlives the disposed client, and the caller owns and must dispose it.
            return (result, httpResponseMessage, null);
        }

        public static async Task<bool> IsHttpResponseSuccessful(string uriString, IWebProxy proxy = null)
        {
            (bool result, HttpResponseMessage httpResponseMessage, _) = await GetHttpResponse(uriString, proxy);
            if (httpResponseMessage != null)
                httpResponseMessage.Dispose();

            return result;
        }
    }
}
