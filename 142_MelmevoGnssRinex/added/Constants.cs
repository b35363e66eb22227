namespace Melmevo.Gnss.Rinex
{
    /// <summary>Limits of the RINEX data the library reads and writes.</summary>
    public static class Constants
    {
        /// <summary>The highest observation data rate [Hz] (a 0.01 s interval).</summary>
        public const int MaximumRinexDataRateHz = 100;
    }
}
