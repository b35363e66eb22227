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
        RS232Stream = 200,

        // Modes that the callers name. Modes ordered before Repeat can be queued (OutputService.CanAddToQueue).

        /// <summary>File export.</summary>
        FileExport = 10,

        /// <summary>Bulk export.</summary>
        BulkExport = 20,

        /// <summary>Repeated playback (TunnelSat).</summary>
        Repeat = 50,

        /// <summary>Live output.</summary>
        Live = 60,

        /// <summary>Real time, starting straight away: the live mode (the almanacs are those of now).</summary>
        RealTime = Live,

        /// <summary>Real time, starting at a given time.</summary>
        Scheduled = 80,

        /// <summary>Bulk import to a device.</summary>
        BulkImport = 120,

        /// <summary>Direct buffer accumulation on a device.</summary>
        DirectBufferAccumulation = 130,

        /// <summary>Streaming.</summary>
        Streaming = 210,

        /// <summary>Serial output (NMEA).</summary>
        Serial = 220,

        // The streaming devices' output settings and the orbital trajectory's mode, which the SatGen program (148) names.
        Off = 300,
        ON = 310,
        ON2Hz = 320,
        LowLatency = 330,
        Trajectory = 400,

    }
}
