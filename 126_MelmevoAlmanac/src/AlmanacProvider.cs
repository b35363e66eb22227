namespace Melmevo.Almanac
{
    /// <summary>
    /// Chooses which downloader AlmanacLibrary builds.
    /// </summary>
    public enum AlmanacProvider
    {
        /// <summary>
        /// RLAlmanacServer uses AlmanacServerDownloader; any other value uses third-party sources.
        /// </summary>
        RLAlmanacServer,
        ThirdParty
    }
}
