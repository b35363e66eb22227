namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    /// <summary>The strings the host window (015) takes from the plug-in base's resources.</summary>
    public partial class Resources
    {
        public static string ResumeToolTip => ResourceManager.GetString("ResumeToolTip", Culture);

        public static string StartToolTip => ResourceManager.GetString("StartToolTip", Culture);

        public static string SavePluginSettings => ResourceManager.GetString("SavePluginSettings", Culture);

        public static string NewTest => ResourceManager.GetString("NewTest", Culture);

        public static string ChannelRequiredReason_Basic => ResourceManager.GetString("ChannelRequiredReason_Basic", Culture);

        public static string ChannelRequiredReason_ForCalculatedChannels => ResourceManager.GetString("ChannelRequiredReason_ForCalculatedChannels", Culture);

        public static string ChannelRequiredReason_ForMathsChannels => ResourceManager.GetString("ChannelRequiredReason_ForMathsChannels", Culture);

        public static string ChannelRequiredReason_ForSmoothedChannel => ResourceManager.GetString("ChannelRequiredReason_ForSmoothedChannel", Culture);

        public static string ChannelRequiredReason_UsedInChart => ResourceManager.GetString("ChannelRequiredReason_UsedInChart", Culture);

        public static string ChannelRequiredReason_UsedInDashboard => ResourceManager.GetString("ChannelRequiredReason_UsedInDashboard", Culture);

        public static string ChannelRequiredReason_UsedForHeading => ResourceManager.GetString("ChannelRequiredReason_UsedForHeading", Culture);

        public static string ChannelRequiredReason_UsedInFrequencyDistribution => ResourceManager.GetString("ChannelRequiredReason_UsedInFrequencyDistribution", Culture);

        public static string ChannelRequiredReason_UsedInTest => ResourceManager.GetString("ChannelRequiredReason_UsedInTest", Culture);

        public static string ChannelRequiredReason_UsedInADASMap => ResourceManager.GetString("ChannelRequiredReason_UsedInADASMap", Culture);
    

        public static string CanChannels => ResourceManager.GetString("CanChannels", Culture);

        public static string CheckForUpdates => ResourceManager.GetString("CheckForUpdates", Culture);

        public static string FileInformation => ResourceManager.GetString("FileInformation", Culture);

        public static string Help => ResourceManager.GetString("Help", Culture);

        public static string ReleaseNotes => ResourceManager.GetString("ReleaseNotes", Culture);

        public static string SaveDataAs => ResourceManager.GetString("SaveDataAs", Culture);
    }
}
