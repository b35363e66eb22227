/*
 * Treats a geodetic position as valid unless latitude and longitude are both exactly zero.
 */
using Melmevo.Geodetics;

namespace Melmevo.SetupUI.VBOX4
{
    internal static class GeodeitcExtensions
    {
        internal static bool IsValid(this Geodetic @this)
            => (@this.Latitude != 0) || (@this.Longitude != 0);
    }
}
