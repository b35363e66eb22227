using System;

namespace Melmevo.DataSource.Nmea
{
    /// <summary>
    /// The NMEA sentences a unit can be set to send on its serial port; any combination may be
    /// chosen (the set-up modules keep one rate per sentence and set a flag for each non-zero one).
    /// </summary>
    [Flags]
    public enum NmeaMessages
    {
        None = 0,
        GGA = 1,
        GLL = 2,
        GSA = 4,
        GST = 8,
        GSV = 16,
        RMC = 32,
        VTG = 64,
        ZDA = 128,
    }
}
