/*
 * Returns the external battery voltage as text through an out parameter.
 */
namespace Melmevo.VBox.Setup
{
    public interface IExternalBattery
    {
        void GetBatteryVoltages(out string externalVoltage);
    }
}
