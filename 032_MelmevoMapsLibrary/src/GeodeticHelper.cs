using Melmevo.Geodetics;
using Melmevo.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.MapsLibrary
{
    /// <summary>
    /// An helper providing the different methods for <see cref="Geodetic"/> object.
    /// </summary>
    public static class GeodeticHelper
    {
        /// <summary>
        /// Measure the distance in km.
        /// </summary>
        /// <param name="points">Input points.</param>
        /// <returns>Returns the distance in km.</returns>
        internal static double MeasureDistanceKm(List<Geodetic> points)
        {
            // The 0.001 factor treats each SurfaceDistance leg as metres, e.g. legs of 1200 and
            // 800 give 2.0 km.
            return points.SelectPair((prev, current)=>prev.SurfaceDistance(ref current)).Sum() * 0.001; // Distance in KM.
        }
    }
}
