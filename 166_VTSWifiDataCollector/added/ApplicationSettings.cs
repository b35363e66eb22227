namespace VTSWifiDataCollector
{
    /// <summary>
    /// The program's preferences that the update check reads and changes, kept in the user settings.
    /// </summary>
    internal class ApplicationSettings
    {
        public bool AutomaticallyCheckForUpdates
        {
            get => Properties.Settings.Default.AutomaticallyCheckForUpdates;
            set
            {
                Properties.Settings.Default.AutomaticallyCheckForUpdates = value;
                Properties.Settings.Default.Save();
            }
        }
    }
}
