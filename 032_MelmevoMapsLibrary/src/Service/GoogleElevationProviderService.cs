/*
 * Queries the Google elevation web API for one position and returns the first result's elevation,
 * or null when the request fails or no elevation can be read. Each call builds its request with
 * the shared Google key from APIKeyHelper, gets an HTTP client from the stored network service and
 * disposes it after the request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Melmevo.Geodetics;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    /// <summary>
    /// Provides the ability to get google elevation.
    /// </summary>
    public class GoogleElevationProviderService: IElevationProviderService
    {
        private readonly INetworkService _networkService;

        /// <summary>
        /// Initializes a new instance of <see cref="GoogleElevationProviderService"/> class.
        /// </summary>
        /// <param name="networkService">Network service.</param>
        public GoogleElevationProviderService(INetworkService networkService)
        {
            this._networkService = networkService;
        }
        /// <summary>
        /// Gets the elevation of the provided position.
        /// </summary>
        /// <param name="position">Position.</param>
        /// <returns>Returns the elevation.</returns>
        public async Task<double?> GetElevationAsync(Geodetic position)
        {
            // Latitude comes before longitude, and invariant culture keeps a decimal point, so a
            // comma-decimal locale cannot break the comma-separated pair.
            var requestUri = $"https://maps.googleapis.com/maps/api/elevation/json?locations={(position.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture))},{(position.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture))}&key={APIKeyHelper.GoogleAPIKey}";
            var httpClient = _networkService.GetHttpClient(("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)"), ("Referer", "http://www.microsoft.com"));
            string jsonResult;
            try
            {
                jsonResult = await httpClient.GetStringAsync(requestUri);
            }
            catch (HttpRequestException)
            {
                // A failed HTTP request becomes null, which the steps below turn into a null
                // elevation instead of an exception.
                jsonResult = null;
            }

            finally
            {
                httpClient?.Dispose();
            } 
            var jsonToken = jsonResult != null ? (JObject)JsonConvert.DeserializeObject(jsonResult) : null;

            // Each null-conditional step yields null when "results" is missing or empty.
            var json = (jsonToken)?["results"]?.First?["elevation"]?.ToString();
            // A null or unparsable string gives null rather than 0, so callers can tell "no data"
            // from sea level.
            return double.TryParse(json, out var result) ? result : default(double?);
        }
    }
}
