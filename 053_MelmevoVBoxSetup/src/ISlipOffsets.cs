/*
 * Holds the antenna separation, the orientation mode and five lever-arm slip offsets: one at the
 * centre of gravity and one at each of the four wheel corners.
 */
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    public interface ISlipOffsets
    {
        float AntennaSeparation { get; set; }

        OrientationMode Orientation { get; set; }

        ImuLeverArmOffsets CentreOfGravitySlipOffset { get; set; }

        ImuLeverArmOffsets FrontLeftSlipOffset { get; set; }

        ImuLeverArmOffsets FrontRightSlipOffset { get; set; }

        ImuLeverArmOffsets RearLeftSlipOffset { get; set; }

        ImuLeverArmOffsets RearRightSlipOffset { get; set; }

    }
}
