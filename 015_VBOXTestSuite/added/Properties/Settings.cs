namespace VBOXTestSuite.Properties
{
    using System.Collections.Specialized;
    using System.Configuration;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;
    using VBOXTestSuite.Persistence;

    /// <summary>
    /// The program's user settings, with the members that the files read and write.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        public UserLevelSettingsForAllPlugins AllPluginsCommonSetting
        {
            get => (UserLevelSettingsForAllPlugins)this[nameof(AllPluginsCommonSetting)];
            set => this[nameof(AllPluginsCommonSetting)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoCheckUpdates
        {
            get => (bool)this[nameof(AutoCheckUpdates)];
            set => this[nameof(AutoCheckUpdates)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ClearAllDontAskAgain
        {
            get => (bool)this[nameof(ClearAllDontAskAgain)];
            set => this[nameof(ClearAllDontAskAgain)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Culture
        {
            get => (string)this[nameof(Culture)];
            set => this[nameof(Culture)] = value;
        }

        [UserScopedSetting]
        public PersistenceObject DefaultVBTSPluginsAndLayout
        {
            get => (PersistenceObject)this[nameof(DefaultVBTSPluginsAndLayout)];
            set => this[nameof(DefaultVBTSPluginsAndLayout)] = value;
        }

        /// <summary>The remote server last connected to; the default is this computer.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string LastRemoteServerUrlUsed
        {
            get => (string)this[nameof(LastRemoteServerUrlUsed)];
            set => this[nameof(LastRemoteServerUrlUsed)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastRemoteServerPortNumberUsed
        {
            get => (int)this[nameof(LastRemoteServerPortNumberUsed)];
            set => this[nameof(LastRemoteServerPortNumberUsed)] = value;
        }

        [UserScopedSetting]
        public WindowPlacementSetting PlacementSetting
        {
            get => (WindowPlacementSetting)this[nameof(PlacementSetting)];
            set => this[nameof(PlacementSetting)] = value;
        }

        [UserScopedSetting]
        public PluginSettingPersistenceCollection PluginSettings
        {
            get => (PluginSettingPersistenceCollection)this[nameof(PluginSettings)];
            set => this[nameof(PluginSettings)] = value;
        }

        /// <summary>The identifiers of the pinned plug-ins, separated by commas.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PluginsPinned
        {
            get => (string)this[nameof(PluginsPinned)];
            set => this[nameof(PluginsPinned)] = value;
        }

        [UserScopedSetting]
        public StringCollection RecentConfigurationsUsed
        {
            get => (StringCollection)this[nameof(RecentConfigurationsUsed)];
            set => this[nameof(RecentConfigurationsUsed)] = value;
        }

        [UserScopedSetting]
        public StringCollection RecentFilesUsed
        {
            get => (StringCollection)this[nameof(RecentFilesUsed)];
            set => this[nameof(RecentFilesUsed)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RibbonMinimised
        {
            get => (bool)this[nameof(RibbonMinimised)];
            set => this[nameof(RibbonMinimised)] = value;
        }

        [UserScopedSetting]
        public UnitAndFormatOptions UnitFormatOptions
        {
            get => (UnitAndFormatOptions)this[nameof(UnitFormatOptions)];
            set => this[nameof(UnitFormatOptions)] = value;
        }
    }
}
