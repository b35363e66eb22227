namespace Melmevo.Gnss
{
    /// <summary>
    /// The satellite constellations. The first five values are the ones the SatGen API passes as integers
    /// (GPS, GLONASS, BeiDou, Galileo, NavIC). The callers spell some names two ways; the second spellings
    /// are the same values.
    /// </summary>
    public enum ConstellationType
    {
        Unknown = -1,
        GPS = 0,
        Glonass = 1,
        BeiDou = 2,
        Galileo = 3,
        NavIC = 4,
        SBAS = 5,
        QZSS = 6,
        /// <summary>GPS and BeiDou signals planned together.</summary>
        GpsBds = 7,

        Gps = GPS,
        GLONASS = Glonass,
        Beidou = BeiDou,
        Navic = NavIC,
        Sbas = SBAS,
        Qzss = QZSS,
    }
}
