/*
 * Holds a fixed set of IMU alignment options: three on/off flags for roof mount, robot blend and
 * ADAS mode, plus two lever arm offsets set once by the constructor.
 */
namespace Melmevo.VBox.Setup
{
    internal readonly struct KalmanFilterAlignSettings
    {
        internal readonly bool RoofMountEnabled;
        internal readonly bool RobotBlendEnabled;
        internal readonly bool AdasModeEnabled;
        internal readonly ImuLeverArmOffsets RoofMountLeverArmOffset;
        internal readonly ImuLeverArmOffsets ImuLeverArmOffset;

        /// <summary>
        /// The IMU offset parameter comes before the roof-mount offset, which is the reverse of the
        /// field order. Each field gets a new ImuLeverArmOffsets built from its argument.
        /// </summary>
        internal KalmanFilterAlignSettings(bool roofMount, bool robotBlend, bool adasMode, ImuLeverArmOffsets imuLeverArmOffset, ImuLeverArmOffsets roofMountLeverArmOffset)
        {
            RoofMountEnabled = roofMount;
            RobotBlendEnabled = robotBlend;
            AdasModeEnabled = adasMode;
            ImuLeverArmOffset = new ImuLeverArmOffsets(imuLeverArmOffset);
            RoofMountLeverArmOffset = new ImuLeverArmOffsets(roofMountLeverArmOffset);
        }
    }
}
