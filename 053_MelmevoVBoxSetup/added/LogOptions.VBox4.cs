using System;
using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 4 module's (091) form of the log options: as the full form, with the serial output
    /// rate as the settings image holds it (a <see cref="SerialOutputRate"/> value in a byte); whether
    /// its view sets the values with up-down controls (isUpDown) is read by nothing here.
    /// </summary>
    public partial class LogOptions
    {
        public LogOptions(
            short unitType,
            LogRate defaultLogRate,
            LogRate logRateHz,
            byte serialUpdateRate,
            byte stopLoggingdelay,
            ushort gpsMinimumSpeed,
            List<(AvailableChannel Channel, AdvancedLogCondition Condition, float Value)> advancedLoggingSettings,
            IStandardChannels standardChannels,
            Action checkLogEnabledStatus,
            Action calculateSerialUsage,
            bool isUpDown)
            : this(unitType, defaultLogRate, logRateHz, (SerialOutputRate)serialUpdateRate, stopLoggingdelay, gpsMinimumSpeed, advancedLoggingSettings, standardChannels, checkLogEnabledStatus, calculateSerialUsage)
        {
        }
    }
}
