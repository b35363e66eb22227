using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Service to retrieve routes between two positions
	/// </summary>
	public interface IRouteProviderService
	{
        /// <summary>
        /// Gets the directions between an origin and a destination.
        /// </summary>
        /// <param name="origin">The geodetic position of the origin.</param>
        /// <param name="destination">The geodetic position of the destination.</param>
        /// <param name="routingMode">The routing mode to use to drive.</param>
        /// <returns></returns>
        Task<Directions> GetDirectionsAsync(Geodetic origin, Geodetic destination, RoutingMode routingMode);
	}
}
