using System.Collections.Generic;
using Melmevo.Geodetics;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Service used to export the list of geodetic position to the given format.
	/// </summary>
	public interface IExportService
	{
		/// <summary>
		/// Exports the list of geodetic position to KML.
		/// </summary>
		/// <param name="route">The list of position to export.</param>
		/// <param name="omitElevation">True to force no elevation, else False.</param>
		/// <returns></returns>
		string ToKML(IEnumerable<Geodetic> route, bool omitElevation);
	}
}
