/*
 * Describes a rectangular map region by its top-left corner, a longitude width, a latitude height
 * and an altitude depth. The three-argument constructor sets the depth to 0.
 */
using Melmevo.Geodetics;

namespace Melmevo.MapsLibrary.Model
{
    public class MapArea
    {
        public MapArea(Geodetic topLeft, double widthLng, double heightLat)
            : this(topLeft, widthLng, heightLat, 0)
        {
        }

        /// <summary>
        /// Class that stores a rectangular area of latitude and longitude (plus an optional altitude depth).
        /// </summary>
        public MapArea(Geodetic topLeft, double widthLng, double heightLat, double depthAlt)
        {
            TopLeft = topLeft;
            WidthLng = widthLng;
            HeightLat = heightLat;
            DepthAlt = depthAlt;
        }

        public Geodetic TopLeft { get; }

        /// <summary>
        /// StartLng and StartLat are recomputed from TopLeft through ToDegrees on every read; they
        /// are not stored.
        /// </summary>
        public double StartLng => TopLeft.Longitude.ToDegrees();

        public double StartLat => TopLeft.Latitude.ToDegrees();

        public double WidthLng { get; }

        public double HeightLat { get; }

        public double DepthAlt { get; }
    }
}
