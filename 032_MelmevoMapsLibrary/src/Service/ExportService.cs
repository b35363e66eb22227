using System.Collections.Generic;
using System.Text;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Properties;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Service
{
    /// <summary>
    /// Export Service
    /// </summary>
    public class ExportService: IExportService
    {
        /// <summary>
        /// Converts collection of geodetic to KML format.
        /// </summary>
        /// <param name="route">Collection of geodetics.</param>
        /// <param name="omitElevation"><see langword="true"/> to omit the elevation for KML else <see langword="false"/>.</param>
        /// <returns>Returns KML.</returns>
        public string ToKML(IEnumerable<Geodetic> route, bool omitElevation)
        {
            var kml = Resources.KMLExportTemplate;
            StringBuilder markerskml = new StringBuilder();
            // KML coordinate tuples are whitespace separated, so each one gets a trailing space.
            // An empty route inserts an empty string.
            route.ForEach(x => markerskml.Append(x.ToKMLCoordinates(omitElevation) + " "));
            // Replaces every "{LineString}" placeholder in the template with the same coordinate
            // text.
            return kml.Replace("{LineString}", markerskml.ToString());
        }
    }
}
