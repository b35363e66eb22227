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

        public SurveyedPointType PointType { get; }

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
