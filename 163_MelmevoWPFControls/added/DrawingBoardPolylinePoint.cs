using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// One point of a polyline or polygon: a local position (north/east/down from the shape's
    /// reference), its lat/long when known, and the time it was recorded. A default point has no
    /// location.
    /// </summary>
    public partial struct DrawingBoardPolylinePoint
    {
        public DrawingBoardPolylinePoint(LatLongAndXY point, InterpolatableTime occuredAt = default)
        {
            Location = point.XYPoint;
            LatLongLocation = point.LatLong;
            OccuredAt = occuredAt;
            HeadingInDegree = point.Heading;
        }

        public LocalTangentPlane? Location { get; set; }

        public Geodetic? LatLongLocation { get; set; }

        public InterpolatableTime OccuredAt { get; set; }

        public double? HeadingInDegree { get; set; }

        /// <summary>
        /// The lat/long worked out from the local location and the given reference (used when the
        /// point holds no lat/long of its own).
        /// </summary>
        public Geodetic LessAccurateLatLong(Geodetic reference) => (Location ?? new LocalTangentPlane(0, 0, 0)).ToGeodetic(reference);
    }
}
