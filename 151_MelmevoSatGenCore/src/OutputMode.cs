using System;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The numbers are spaced out, so new modes can go between them without renumbering the stored
    /// values.
    /// </summary>
    [Serializable()]
    public enum OutputMode
    {

        /// <summary>Supported by: All devices</summary>
        File = 0,

        /// <summary>Supported by: LabSat3W</summary>
        /// Let Tracktester set all values.
        RealTimeUser = 100,

        /// <summary>Supported by: LabSat3W</summary>
        /// Will be driven by a Sat file.
        RealTimeCurrent = 110,

        /// <summary>Supported by: TunnelSat</summary>
        RS232Stream = 200
    }
}
