namespace Melmevo.Geodetics
{
    /// <summary>
    /// Travel over the surface on a sphere of the radius given, or on the default one (the mean
    /// earth radius) when none is given, as the VBOX 4 module's local datum heading (091) asks it.
    /// </summary>
    public static class GeodeticTravelSphere
    {
        public static Geodetic SurfaceTravel(this Geodetic position, double bearing, double distance, double? sphereRadius) =>
            position.SurfaceTravel(bearing, sphereRadius.HasValue ? distance * Geodetic.MeanEarthRadius / sphereRadius.Value : distance);
    }
}
