using System;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// How an NMEA file trajectory takes its speed: from the RMC/VTG ground speed the file gives (UseSpeed), or
    /// from ground speed and heading worked out from the positions.
    /// </summary>
    [Flags]
    public enum NmeaTrajectoryOptions
    {
        None = 0,
        UseSpeed = 1,
        RmcVtgGroundSpeed = UseSpeed,
        GroundSpeedAndHeading = 2,
    }
}
