using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A lever arm offset between two points of the vehicle (antenna, IMU, wheel, ...): each axis
    /// as a distance and a direction (right or left, ahead or behind, above or below).
    /// </summary>
    public class ImuLeverArmOffsets : BasePropertyChanged
    {
        public ImuLeverArmOffsets(double rightLeft, double aheadBehind, double aboveBelow, bool isRightLeftEnabled, bool isAheadBehindEnabled, bool isAboveBelowEnabled)
        {
        }

        public ImuLeverArmOffsets(ImuLeverArmOffsets other)
        {
        }
    }
}
