/*
 * Replaces one lever-arm offset in use with another, given both offsets.
 */
namespace Melmevo.VBox.Setup
{
    public interface IDualAntennaSettings
    {
        void ChangeOffsetInUse(ImuLeverArmOffsets offsetToReplace, ImuLeverArmOffsets newOffset);
    }
}
