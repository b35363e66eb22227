namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A radio band by its carrier frequency in hertz: the code reads (uint)band as the channel frequency.
    /// The values are the carrier frequencies of the GNSS interface specifications.
    /// </summary>
    public enum FrequencyBand : uint
    {
        None = 0,

        /// <summary>GPS L1, Galileo E1, QZSS L1, SBAS L1, BeiDou B1C.</summary>
        L1 = 1575420000,

        /// <summary>GPS L2.</summary>
        L2 = 1227600000,

        /// <summary>GPS L5, Galileo E5a, BeiDou B2a, NavIC L5, SBAS L5.</summary>
        L5 = 1176450000,

        /// <summary>GLONASS G1 (FDMA centre).</summary>
        G1 = 1602000000,

        /// <summary>GLONASS G2 (FDMA centre).</summary>
        G2 = 1246000000,

        /// <summary>GLONASS G3.</summary>
        G3 = 1202025000,

        /// <summary>Galileo E5b, BeiDou B2I/B2b.</summary>
        E5b = 1207140000,

        /// <summary>Galileo E5 (AltBOC centre).</summary>
        E5 = 1191795000,

        /// <summary>Galileo E6.</summary>
        E6 = 1278750000,

        /// <summary>BeiDou B1I.</summary>
        B1I = 1561098000,

        /// <summary>BeiDou B3I.</summary>
        B3I = 1268520000,

        /// <summary>NavIC S band.</summary>
        S = 2492028000,
    }
}
