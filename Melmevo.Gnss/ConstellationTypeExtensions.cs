namespace Melmevo.Gnss
{
    /// <summary>
    /// Names of the constellations (the enum has two spellings for some values, so its own ToString is not stable).
    /// </summary>
    public static class ConstellationTypeExtensions
    {
        /// <summary>Short lower-case name, e.g. glo; used in almanac folder names and almanac files.</summary>
        public static string ToShortName(this ConstellationType constellationType)
        {
            switch (constellationType)
            {
                case ConstellationType.GPS: return "gps";
                case ConstellationType.Glonass: return "glo";
                case ConstellationType.BeiDou: return "bds";
                case ConstellationType.Galileo: return "gal";
                case ConstellationType.NavIC: return "nav";
                case ConstellationType.SBAS: return "sbas";
                case ConstellationType.QZSS: return "qzss";
                case ConstellationType.GpsBds: return "gpsbds";
                default: return "unknown";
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
