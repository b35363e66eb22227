namespace VTSWifiDataCollector
{
    /// <summary>
    /// The program's preferences that the update check reads and changes.
    /// </summary>
    internal class ApplicationSettings
    {
        public bool AutomaticallyCheckForUpdates { get; set; }
    }
}
