namespace Melmevo.Almanac
{
    /// <summary>
    /// Chooses the root folder and whether files are split by constellation and year.
    /// </summary>
    public enum AlmanacLocalStorageOptions
    {
        /// <summary>
        /// Default stores under MyDocuments, split by constellation and year.
        /// </summary>
        Default = 0,
        UserTemp = 1,
        /// <summary>
        /// Stores almanacs for all constellations in the same local directory.
        /// App may be using this functionality, but defaulting this behaviour so existing apps don't break.
        /// </summary>
        LegacyDefault = 2,
        /// <summary>
        /// Stores under the local application data folder, split by constellation and year.
        /// </summary>
        LocalAppDataFolder = 3
    }
}
