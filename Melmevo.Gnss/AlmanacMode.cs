namespace Melmevo.Gnss
{
    /// <summary>
    /// Where the almanac of a constellation comes from.
    /// </summary>
    public enum AlmanacMode
    {
        /// <summary>Downloaded for the simulation date.</summary>
        Auto,
        /// <summary>Chosen by the user.</summary>
        Manual,
        /// <summary>Read from a file.</summary>
        File,
        /// <summary>Satellites defined by the user.</summary>
        UserDefined,
        /// <summary>A built-in almanac used again for any date.</summary>
        Repeating,
    }
}
