/*
 * Holds log options and returns CAN log and telemetry channel values through out parameters.
 */
namespace Melmevo.VBox.Setup
{
    public interface ILogging
    {
        LogOptions LogOptions { get; set; }

        void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2);

        void GetAdvancedLoggingDataForEeprom();
    }
}
