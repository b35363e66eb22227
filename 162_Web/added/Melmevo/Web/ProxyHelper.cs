using System;
using System.Net;
using System.Threading.Tasks;

namespace Melmevo.Web
{
    /// <summary>
    /// Finds the system proxy and whether the internet can be reached through it.
    /// </summary>
    public static class ProxyHelper
    {
        /// <summary>
        /// The system proxy for web requests, whether one is set up, and whether the internet answered through it.
        /// </summary>
        public class ProxyInfo
        {
            public IWebProxy Proxy { get; set; }

            /// <summary>The proxy address, or null when requests go direct.</summary>
            public string Server { get; set; }

            public bool IsProxyEnabled { get; set; }

            /// <summary>Whether a probe site answered through the proxy (checked only when a proxy is set up).</summary>
            public bool IsConnected { get; set; }
        }

        /// <summary>The password as GetProxy takes it (StringEncryption's form), for a credentials dialog.</summary>
        public static string EncryptPassword(string password) => StringEncryption.Encrypt(password);

        /// <summary>
        /// The system proxy, with the user's credentials when given (the password as StringEncryption made it),
        /// else the default network credentials.
        /// </summary>
        public static ProxyInfo GetProxy(string username = null, string encryptedPassword = null)
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = string.IsNullOrEmpty(username)
                ? CredentialCache.DefaultNetworkCredentials
                : new NetworkCredential(username, StringEncryption.Decrypt(encryptedPassword ?? string.Empty));

            var probe = new Uri(NetworkHelper.ProbeUris[0]);
            Uri server = proxy.IsBypassed(probe) ? null : proxy.GetProxy(probe);
            var info = new ProxyInfo { Proxy = proxy, Server = server?.ToString(), IsProxyEnabled = server != null && server != probe };
            info.IsConnected = info.IsProxyEnabled && NetworkHelper.InternetAvailable(proxy);
            return info;
        }

        public static Task<ProxyInfo> GetProxyAsync(string username = null, string encryptedPassword = null)
        {
            return Task.Run(() => GetProxy(username, encryptedPassword));
        }
    }
}
