/*
 * Extension methods converting between Geodetic coordinates, held in radians, and GMap.NET
 * PointLatLng, held in degrees.
 */
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Melmevo.Geodetics;
using static Melmevo.Geodetics.ExtensionMethods;

namespace Melmevo.MapsLibrary.Win
{
    public static class TypeConversionHelper
    {
        public static PointLatLng ToPointLatLng(this Geodetic point)
        {
            return new PointLatLng
            {
                Lat = point.Latitude.ToDegrees(),
                Lng = point.Longitude.ToDegrees(),
            };
        }

        public static Geodetic ToGeodetic(this PointLatLng point)
        {
            // Height is fixed at 0, so a Geodetic's height is lost on a round trip through
            // PointLatLng.
            return new Geodetic(point.Lat.ToRadians(), point.Lng.ToRadians(), 0);
        }
    }
}
