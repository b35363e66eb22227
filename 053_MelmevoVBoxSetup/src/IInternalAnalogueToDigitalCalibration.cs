using Melmevo.Comms.Serial;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is an extension of calibration to prevent dependency issues
    /// </summary>
    public interface IInternalAnalogueToDigitalCalibration
    {
        /// <summary>
        /// Port this module can calibrate on.
        /// </summary>
        ComPort Port { get; }

        /// <summary>
        /// Properties that have been overriden can specify to the setup when internal calibration is required.
        /// </summary>
        bool IsInternalA2DCalibrationEnabled { get; }

        /// <summary>
        /// Returns raw voltages, suggesting a two point calibration.
        /// <param name="data">Output array will be provided back to the user, as the size has been calculated from the unit.</param>
        /// </summary>
        bool GetRawReadings(out double[] data);

        /// <summary>
        /// Check raw data.
        /// </summary>
        /// <param name="fiveVoltsRaw">Five Volt Raw Data</param>
        /// <param name="twelveVoltsRaw">Twelve Volt Raw Data</param>
        /// <param name="numberOfChannels">Number of channels to check.</param>
        (bool dataIsValid, bool deemsFirmwareIsTooOld)[] CheckRawValues(double[] fiveVoltsRaw, double[] twelveVoltsRaw, int numberOfChannels);

        /// <summary>
        /// Calibrates the unit for an arbitrary number of channels.
        /// If no number of channels is entered, defaults to 4 for backwards compatibility.
        /// </summary>
        bool Calibrate(double fiveVoltMeasured, double[] fiveVoltRaw, double twelveVoltMeasured, double[] twelveVoltRaw, int numberOfChannels = 4);
    }
}
