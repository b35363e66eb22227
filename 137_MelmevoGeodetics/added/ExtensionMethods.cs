using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// Angle conversions for values held in radians (the geodetic types) and degrees (maps, user input).
    /// </summary>
    public static class ExtensionMethods
    {
        public static double ToDegrees(this double radians) => radians * 180 / Math.PI;

        public static double ToRadians(this double degrees) => degrees * Math.PI / 180;
    }
}
