/*
 * Treats a geodetic position as set unless both its latitude and longitude are exactly zero.
 */
using Melmevo.Geodetics;

namespace Melmevo.SetupUI.VBOX3iv2 {
    internal static class GeodeitcExtensions {
        internal static bool IsValid(this Geodetic @this) => @this.Latitude != 0 || @this.Longitude != 0;
    }
}
