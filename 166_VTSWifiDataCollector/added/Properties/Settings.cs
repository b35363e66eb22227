namespace VTSWifiDataCollector.Properties
{
    /// <summary>
    /// The main window's settings, kept beside the file format choice: the server the VDMS units
    /// send their results to, where and how the reports are written, and the automatic update check.
    /// </summary>
    internal sealed partial class Settings
    {
        /// <summary>The server's IP address as the address control holds it (first byte lowest); the default is 127.0.0.1.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16777343")]
        public uint ServerAddress
        {
            get { return (uint)this["ServerAddress"]; }
            set { this["ServerAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7001")]
        public int ServerPort
        {
            get { return (int)this["ServerPort"]; }
            set { this["ServerPort"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OutputFolder
        {
            get { return (string)this["OutputFolder"]; }
            set { this["OutputFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{VIN}_{YYYY}{MM}{DD}{hh}{mm}{ss}")]
        public string OutputFilenameFormat
        {
            get { return (string)this["OutputFilenameFormat"]; }
            set { this["OutputFilenameFormat"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Csv")]
        public global::VTSWifiDataCollector.OutputFileType OutputFileType
        {
            get { return (global::VTSWifiDataCollector.OutputFileType)this["OutputFileType"]; }
            set { this["OutputFileType"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutomaticallyCheckForUpdates
        {
            get { return (bool)this["AutomaticallyCheckForUpdates"]; }
            set { this["AutomaticallyCheckForUpdates"] = value; }
        }
    }
}
