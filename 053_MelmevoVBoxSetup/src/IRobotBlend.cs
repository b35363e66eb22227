/*
 * Exposes a settable on/off flag for robot blend.
 */
namespace Melmevo.VBox.Setup
{
    public interface IRobotBlend
    {
        bool RobotBlend { get; set; }
    }
}
