using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    /// <summary>
    /// Provides the ability to get elevation.
    /// </summary>
    public class ElevationService : IElevationService
    {
        private readonly INetworkService _networkService;
        private readonly Dictionary<ElevationProvider, IElevationProviderService> _elevationProviderServices;
        
        /// <summary>
        /// Initializes a new instance of <see cref="ElevationService"/> class.
        /// </summary>
        /// <param name="networkService">Network service.</param>
        public ElevationService(INetworkService networkService)
        {
            this._networkService = networkService;
            // Only Google is registered. Each ElevationService builds its own provider, sharing
            // the given network service.
            _elevationProviderServices = new Dictionary<ElevationProvider, IElevationProviderService>
            {
                { ElevationProvider.Google,new GoogleElevationProviderService(networkService) }
            };
        }

        /// <summary>
        /// Gets the elevation from the selected elevation provider.
        /// </summary>
        /// <param name="elevationProvider">Elevation Provider.</param>
        /// <param name="position">Position</param>
        /// <returns>Returns the elevation.</returns>
        public async Task<double?> GetElevation(ElevationProvider elevationProvider, Geodetic position)
        {
            // None returns null without touching the network.
            if (elevationProvider == ElevationProvider.None)
            {
                return default;
            }

            // A provider with no entry in the dictionary throws KeyNotFoundException.
            return await _elevationProviderServices[elevationProvider].GetElevationAsync(position);
        }
    }
}
