using System;

namespace Melmevo.Libraries.Nmea
{
    /// <summary>How an NMEA file is read.</summary>
    [Flags]
    public enum NmeaFileOptions
    {
        /// <summary>Every epoch with a position is kept.</summary>
        None = 0,

        /// <summary>Sentences whose checksum does not match are skipped.</summary>
        VerifyChecksum = 1,
    }
}
