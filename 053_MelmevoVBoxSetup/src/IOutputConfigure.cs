/*
 * Holds output configuration, applies its changes, sets a test value, and starts or stops test
 * mode.
 */
namespace Melmevo.VBox.Setup
{
    public interface IOutputConfigure
    {
        OutputConfigure OutputConfigure { get; set; }

        bool ApplyOutputConfigureChanges();

        bool SetTestValue(double value);

        bool StartStopTestMode(bool startTest, bool stopGpsRequired);
    }
}
