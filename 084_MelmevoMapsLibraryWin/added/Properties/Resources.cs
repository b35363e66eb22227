using System.Globalization;
using System.Resources;

namespace Melmevo.MapsLibrary.Win.Properties
{
    /// <summary>
    /// Strings of the map views, read from Resources.resx in the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Melmevo.MapsLibrary.Win.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string AddWaypointAtEnd => ResourceManager.GetString("AddWaypointAtEnd", resourceCulture);
        internal static string InsertWaypointBeforeSelected => ResourceManager.GetString("InsertWaypointBeforeSelected", resourceCulture);
        internal static string DeleteSelectedWaypoint => ResourceManager.GetString("DeleteSelectedWaypoint", resourceCulture);
        internal static string ExportToKml => ResourceManager.GetString("ExportToKml", resourceCulture);
    }
}
