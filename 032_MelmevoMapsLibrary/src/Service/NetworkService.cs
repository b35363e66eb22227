/*
 * Hands out proxy-aware HttpClient instances and reports internet reachability. The proxy is
 * looked up on first use and cached, so every client, reachability check and connection test
 * shares it. The constructor subscribes to the static network change events, which raise
 * NetworkChanged with a fresh availability check. Dispose must be called to detach those handlers.
 */
using System;
using System.Net.Http;
using Melmevo.Web;
using static Melmevo.Web.ProxyHelper;
using System.Net.NetworkInformation;
using System.Text;
using Melmevo.Utilities;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    public class NetworkService : INetworkService, IDisposable
    {
        private ProxyInfo _proxyInfo;

        public NetworkService()
        {
            NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
            NetworkChange.NetworkAddressChanged += OnNetworkChanged;
        }

        public event EventHandler<bool> NetworkChanged;

        /// <summary>
        /// Each call builds a new client and handler; the caller owns the client and disposes it,
        /// as the route services do with using.
        /// </summary>
        public HttpClient GetHttpClient(params (string header, string header_value)[] headers)
        {
            HttpClient httpClient = new HttpClient(new HttpClientHandler { Proxy = GetProxyInfo().Proxy });
            foreach ((string name, string value) in headers)
            {
                httpClient.DefaultRequestHeaders.Add(name, value);
            }
            return httpClient;
        }

        public bool InternetAvailable()
        {
            return NetworkHelper.InternetAvailable(GetProxyInfo().Proxy);
        }

        public ProxyInfo GetProxyInfo()
        {
            // The cached value is kept for the life of the instance; network changes do not clear
            // it.
            if (_proxyInfo == null)
            {
                _proxyInfo = GetProxy(null, null);
            }
            return _proxyInfo;
        }

        public async Task<bool> CanConnectToUri(string uriString)
        {
            (bool httpResponseOk, HttpResponseMessage responseMessage, Exception error) = await NetworkHelper.GetHttpResponse(uriString, GetProxyInfo().Proxy);
            if (responseMessage != null)
            {
                // Reads the response body synchronously so the full status, headers and content
                // are logged together.
                StringBuilder messageBuilder = new StringBuilder()
                    .AppendLine($"HTTP Response connecting to {responseMessage.RequestMessage.RequestUri.OriginalString}:")
                    .AppendLine(responseMessage.ToString())
                    .AppendLine(responseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                RLLogger.GetLogger().LogMessage(messageBuilder.ToString());
            }
            if (error != null)
            {
                RLLogger.GetLogger().LogException(error, false);
            }
            return httpResponseOk;
        }

        private void OnNetworkChanged(object sender, EventArgs e)
        {
            NetworkChanged?.Invoke(this, InternetAvailable());
        }

        #region IDisposable Support
        public void Dispose()
        {
            // Without removing these handlers, the static events keep this instance reachable and
            // keep calling it.
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
            NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
        }
        #endregion
    }
}
