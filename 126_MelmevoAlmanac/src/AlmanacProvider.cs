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
        ThirdParty,
        /// <summary>
        /// The name the console utility uses for the own almanac server.
        /// </summary>
        MelmevoServer = RLAlmanacServer
    }
}
