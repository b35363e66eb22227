using System;
using System.Net.Http;
using System.Threading.Tasks;
using static Melmevo.Web.ProxyHelper;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// The service used to get network information such as connection
	/// and proxy.
	/// </summary>
	public interface INetworkService
	{
		/// <summary>
		/// Event raised on a network change.
		/// </summary>
		event EventHandler<bool> NetworkChanged;

		/// <summary>
		/// Gets the flag to determine of the network is currently connected
		/// to the internet.
		/// </summary>
		/// <returns>True if the network is connected, False otherwise.</returns>
		bool InternetAvailable();

		/// <summary>
		/// Determined if a connection to a URL can be made or not.
		/// </summary>
		/// <param name="uriString">The URL to connect to.</param>
		/// <returns>True if a connection can be made, False otherwise.</returns>
		Task<bool> CanConnectToUri(string uriString);

		/// <summary>
		/// Gets the <see cref="HttpClient"/> for this network connection.
		/// </summary>
		/// <param name="headers">
		/// The set of http headers to add to the http client	
		/// </param>
		/// <returns>The <see cref="HttpClient"/> for this connection.</returns>
		HttpClient GetHttpClient(params (string header, string header_value)[] headers);

		/// <summary>
		/// Gets the <see cref="ProxyInfo" /> for this network connection.
		/// </summary>
		/// <returns>The proxy information for this connection.</returns>
		ProxyInfo GetProxyInfo();
	}
}
