using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A point surveyed on the vehicle or a line reference: its kind, its local position and its
    /// position on the earth.
    /// </summary>
    public class SurveyedPoint : BasePropertyChanged
    {
        public SurveyedPoint(SurveyedPointType type, AdasPoint point, Geodetic geodetic)
        {
            Type = type;
            Point = point;
            Geodetic = geodetic;
        }

        public SurveyedPointType Type { get; }

        public AdasPoint Point { get; }

        public Geodetic Geodetic { get; }
    }
}
