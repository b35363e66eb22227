using System.Windows.Media;
using Melmevo.DataSource;
using Geodetic = Melmevo.Geodetics.Geodetic;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The map area's live vehicle point: the length of its heading marker (a multiple of the
    /// usual length) and the vehicle outline drawn at it.
    /// </summary>
    public partial class RealTimePoint
    {
        public RealTimePoint(string id, string caption, double logRate, double timeInSeconds, double speedInKmh, Geodetic latlong,
            AngleDegrees heading, Color color, int thickness, double initialHeadingMarkerLength, CursorDimension dimensions = null)
            : this(id, caption, logRate, timeInSeconds, speedInKmh, latlong, heading, color, thickness, dimesion: dimensions)
        {
            InitialHeadingMarkerLength = initialHeadingMarkerLength;
        }

        /// <summary>The heading marker's length as a multiple of the usual length (1 unless set).</summary>
        public double InitialHeadingMarkerLength { get; set; } = 1;
    }
}
