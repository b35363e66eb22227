namespace Melmevo.Gnss
{
    /// <summary>
    /// Names of the constellations (the enum has two spellings for some values, so its own ToString is not stable).
    /// </summary>
    public static class ConstellationTypeExtensions
    {
        /// <summary>Three-letter name, e.g. GLO; used in folder names and almanac files.</summary>
        public static string ToShortName(this ConstellationType constellationType)
        {
            switch (constellationType)
            {
                case ConstellationType.GPS: return "GPS";
                case ConstellationType.Glonass: return "GLO";
                case ConstellationType.BeiDou: return "BDS";
                case ConstellationType.Galileo: return "GAL";
                case ConstellationType.NavIC: return "NAV";
                case ConstellationType.SBAS: return "SBS";
                case ConstellationType.QZSS: return "QZS";
                case ConstellationType.GpsBds: return "GPB";
                default: return "UNK";
            }
        }

        /// <summary>Full name, e.g. GLONASS.</summary>
        public static string ToLongName(this ConstellationType constellationType)
        {
            switch (constellationType)
            {
                case ConstellationType.GPS: return "GPS";
                case ConstellationType.Glonass: return "GLONASS";
                case ConstellationType.BeiDou: return "BeiDou";
                case ConstellationType.Galileo: return "Galileo";
                case ConstellationType.NavIC: return "NavIC";
                case ConstellationType.SBAS: return "SBAS";
                case ConstellationType.QZSS: return "QZSS";
                case ConstellationType.GpsBds: return "GPS/BeiDou";
                default: return "Unknown";
            }
        }
    }
}
