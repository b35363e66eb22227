using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A point surveyed on the vehicle or a line reference: its kind, its local position and its
    /// position on the earth.
    /// </summary>
    public class SurveyedPoint : BasePropertyChanged, IForceItemIndexUpdate
    {
        public SurveyedPoint(SurveyedPointType type, AdasPoint point, Geodetic geodetic)
        {
            PointType = type;
            Point = point;
            Geodetic = geodetic;
        }

        /// <summary>
        /// A point surveyed at the unit's position: its offset from the origin is turned into the
        /// vehicle's frame by the forward direction (degrees from north): X to the right
        /// (east x cos - north x sin), Y forward (north x cos + east x sin), Z down.
        /// </summary>
        public SurveyedPoint(SurveyedPointType type, Geodetic origin, double forwardDirection, Geodetic position)
            : this(type, ToVehicleFrame(origin, forwardDirection, position), position)
        {
        }

        public SurveyedPointType PointType { get; }

        /// <summary>The position the point was surveyed at.</summary>
        public Geodetic RawPoint => Geodetic;

        private static AdasPoint ToVehicleFrame(Geodetic origin, double forwardDirection, Geodetic position)
        {
            var ned = position.ToNed(origin);
            double heading = forwardDirection * System.Math.PI / 180.0;
            double sin = System.Math.Sin(heading);
            double cos = System.Math.Cos(heading);
            return new AdasPoint(ned.East * cos - ned.North * sin, ned.North * cos + ned.East * sin, ned.Down);
        }

        public bool UpdateItemIndex { get; private set; }

        /// <summary>Makes a list showing the point number it again.</summary>
        public void ForceUpdateItemIndex()
        {
            UpdateItemIndex = true;
            RaisePropertyChanged(nameof(UpdateItemIndex));
            UpdateItemIndex = false;
        }

        public AdasPoint Point { get; }

        public Geodetic Geodetic { get; }
    }
}
