/*
 * Holds settable active and enabled flags for high-speed logging.
 */
namespace Melmevo.VBox.Setup
{
    public interface IHighSpeedLogging
    {
        bool IsActive { get; set; }

        bool IsEnabled { get; set; }
    }
}
