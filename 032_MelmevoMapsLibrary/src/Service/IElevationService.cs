using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Service
{
	/// <inheritdoc />
	/// <summary>
	/// Service used to retrieve elevation values.
	/// </summary>
	public interface IElevationService
	{
		/// <summary>
		/// Gets the elevation of a position.
		/// </summary>
		/// <param name="elevationProvider">The elevation provider to use.</param>
		/// <param name="position">The position to retrieve the elevation for.</param>
		/// <returns></returns>
		Task<double?> GetElevation(ElevationProvider elevationProvider, Geodetic position);
	}
}
