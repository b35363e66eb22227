namespace Melmevo.Gnss
{
    /// <summary>
    /// How the number of simulated satellites is limited.
    /// </summary>
    public enum SatCountLimitMode
    {
        /// <summary>No limit.</summary>
        Off,
        /// <summary>The limit is chosen from the output device.</summary>
        Automatic,
        /// <summary>The user sets the limit.</summary>
        Manual,
        /// <summary>The user picks the satellites (classic user interface).</summary>
        ClassicUI,
        /// <summary>Expert settings.</summary>
        Expert,
    }
}
