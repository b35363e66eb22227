/*
 * Returns the front panel hardware revision as a string.
 */
namespace Melmevo.VBox.Setup
{
    public interface IFrontPanel
    {
        string GetFrontPanelHardwareRevision();
    }
}
