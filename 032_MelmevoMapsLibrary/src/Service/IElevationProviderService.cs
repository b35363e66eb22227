using System.Threading.Tasks;
using Melmevo.Geodetics;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Service to retrieve elevation details from a <see cref="Geodetic"/> position.
	/// </summary>
	public interface IElevationProviderService
	{
        /// <summary>
        /// Gets the elevation of a position.
        /// </summary>
        /// <param name="position">The position to retrieve the elevation for.</param>
        /// <returns></returns>
        Task<double?> GetElevationAsync(Geodetic position);
	}
}
