/*
 * Converts signposts and static targets into Geodetic positions. Each method returns null when
 * latitude or longitude is missing. Otherwise it divides both by 60 before passing them as
 * degrees, so a stored 3060 becomes 51.
 */
namespace Melmevo.Libraries.Adas
{
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;

    public static class ADASInterfaaces
    {
        public static Geodetic ToGeodetic(this ISignPost signpost)
        {
            if (signpost.Latitude == null || signpost.Longitude == null)
            {
                return null;
            }

            double latitude = (double)signpost.Latitude.Value / 60d;
            double longitude = (double)signpost.Longitude.Value / 60d;

            // A missing altitude becomes 0 metres rather than making the whole result null.
            return Geodetic.FromDegrees(latitude, longitude, (double)(signpost.Altitude ?? (DistanceMetres)0d));
        }

        public static Geodetic ToGeodetic(this IStaticTarget statticTarget)
        {
            if (statticTarget.Latitude == null || statticTarget.Longitude == null)
            {
                return null;
            }

            double latitude = (double)statticTarget.Latitude.Value / 60d;
            double longitude = (double)statticTarget.Longitude.Value / 60d;

            // Same rule as for signposts: a missing altitude is taken as 0.
            return Geodetic.FromDegrees(latitude, longitude, (double)(statticTarget.Altitude ?? (DistanceMetres)0d));
        }
    }
}
