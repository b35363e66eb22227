namespace Melmevo.Gnss.SatGen
{
    /// <summary>Unit conversions of the VBOX file trajectory.</summary>
    internal static class GeoConstants
    {
        /// <summary>Degrees per minute of arc: VBOX positions are in minutes.</summary>
        internal const double DPS = 1.0 / 60.0;

        /// <summary>km/h to m/s.</summary>
        internal const double KPHTMS = 1.0 / 3.6;
    }
}
