namespace VBOXTestSuite.Properties
{
    /// <summary>
    /// The program's strings (Resources.resx), with the names that the files use.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("VBOXTestSuite.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string AboutTitle => ResourceManager.GetString("AboutTitle", Culture);

        public static string All => ResourceManager.GetString("All", Culture);

        public static string AscFileInUseMessage => ResourceManager.GetString("AscFileInUseMessage", Culture);

        public static string AscFileInUseTitle => ResourceManager.GetString("AscFileInUseTitle", Culture);

        public static string CANDataSelectionDataNotFound => ResourceManager.GetString("CANDataSelectionDataNotFound", Culture);

        public static string CanDataOnlineConnection => ResourceManager.GetString("CanDataOnlineConnection", Culture);

        public static string ChannelMissingMessage => ResourceManager.GetString("ChannelMissingMessage", Culture);

        public static string CheckForUpdates => ResourceManager.GetString("CheckForUpdates", Culture);

        public static string CheckingUpdates => ResourceManager.GetString("CheckingUpdates", Culture);

        public static string ClearAllFiles => ResourceManager.GetString("ClearAllFiles", Culture);

        public static string DownloadAndInstall => ResourceManager.GetString("DownloadAndInstall", Culture);

        public static string EnterChannelName => ResourceManager.GetString("EnterChannelName", Culture);

        public static string EnterDescription => ResourceManager.GetString("EnterDescription", Culture);

        public static string ExceptionMessageHeader => ResourceManager.GetString("ExceptionMessageHeader", Culture);

        public static string FileNotExists => ResourceManager.GetString("FileNotExists", Culture);

        public static string File_Info_ADASNumberOfLines => ResourceManager.GetString("File_Info_ADASNumberOfLines", Culture);

        public static string File_Info_ADASTarget => ResourceManager.GetString("File_Info_ADASTarget", Culture);

        public static string File_Info_ADASTargetNumber => ResourceManager.GetString("File_Info_ADASTargetNumber", Culture);

        public static string File_Info_AdasSignPosts => ResourceManager.GetString("File_Info_AdasSignPosts", Culture);

        public static string File_Info_AdasStaticTargets => ResourceManager.GetString("File_Info_AdasStaticTargets", Culture);

        public static string File_Info_NotEnabled => ResourceManager.GetString("File_Info_NotEnabled", Culture);

        public static string Hide => ResourceManager.GetString("Hide", Culture);

        public static string High => ResourceManager.GetString("High", Culture);

        public static string Low => ResourceManager.GetString("Low", Culture);

        public static string MatchingSignalMessage => ResourceManager.GetString("MatchingSignalMessage", Culture);

        public static string Maximum => ResourceManager.GetString("Maximum", Culture);

        public static string Medium => ResourceManager.GetString("Medium", Culture);

        public static string MergeFiles => ResourceManager.GetString("MergeFiles", Culture);

        public static string MergecFile_InvalidFile => ResourceManager.GetString("MergecFile_InvalidFile", Culture);

        public static string MessageBoxWordCancel => ResourceManager.GetString("MessageBoxWordCancel", Culture);

        public static string MessageBoxWordNo => ResourceManager.GetString("MessageBoxWordNo", Culture);

        public static string MessageBoxWordOK => ResourceManager.GetString("MessageBoxWordOK", Culture);

        public static string MessageBoxWordYes => ResourceManager.GetString("MessageBoxWordYes", Culture);

        public static string Minimum => ResourceManager.GetString("Minimum", Culture);

        public static string NewTest => ResourceManager.GetString("NewTest", Culture);

        public static string NotInstalled => ResourceManager.GetString("NotInstalled", Culture);

        public static string Options => ResourceManager.GetString("Options", Culture);

        public static string PluginReplacementWarning => ResourceManager.GetString("PluginReplacementWarning", Culture);

        public static string RefreshChannelNames => ResourceManager.GetString("RefreshChannelNames", Culture);

        public static string ReleaseNotes => ResourceManager.GetString("ReleaseNotes", Culture);

        public static string RemoteServer => ResourceManager.GetString("RemoteServer", Culture);

        public static string Reset => ResourceManager.GetString("Reset", Culture);

        public static string ResumeToolTip => ResourceManager.GetString("ResumeToolTip", Culture);

        public static string SavePluginSettings => ResourceManager.GetString("SavePluginSettings", Culture);

        public static string ScreenCaptureEndedUnexpectedly => ResourceManager.GetString("ScreenCaptureEndedUnexpectedly", Culture);

        public static string ScreenCaptureInstallPreamble => ResourceManager.GetString("ScreenCaptureInstallPreamble", Culture);

        public static string SelectedSignalMessage => ResourceManager.GetString("SelectedSignalMessage", Culture);

        public static string SettingAlreadyExistsWarning => ResourceManager.GetString("SettingAlreadyExistsWarning", Culture);

        public static string Show => ResourceManager.GetString("Show", Culture);

        public static string SourceString => ResourceManager.GetString("SourceString", Culture);

        public static string StartToolTip => ResourceManager.GetString("StartToolTip", Culture);

        public static string Subject => ResourceManager.GetString("Subject", Culture);

        public static string SystemSettingCantbeReplaced_Message => ResourceManager.GetString("SystemSettingCantbeReplaced_Message", Culture);

        public static string TestSetup => ResourceManager.GetString("TestSetup", Culture);

        public static string Title => ResourceManager.GetString("Title", Culture);

        public static string UnMapped => ResourceManager.GetString("UnMapped", Culture);

        public static string Unknown => ResourceManager.GetString("Unknown", Culture);

        public static string Update => ResourceManager.GetString("Update", Culture);

        public static string UserConfigurable => ResourceManager.GetString("UserConfigurable", Culture);

        public static string VBOXTypeADASModeAndLogRate => ResourceManager.GetString("VBOXTypeADASModeAndLogRate", Culture);

        public static string VBOXTypeAndLogRate => ResourceManager.GetString("VBOXTypeAndLogRate", Culture);

        public static string Variable => ResourceManager.GetString("Variable", Culture);

        public static string VbbFileDetail_DateLog_CreationDate => ResourceManager.GetString("VbbFileDetail_DateLog_CreationDate", Culture);

        public static string VbbFileDetail_DateLog_Error => ResourceManager.GetString("VbbFileDetail_DateLog_Error", Culture);

        public static string VbbFileDetail_DateLog_Info => ResourceManager.GetString("VbbFileDetail_DateLog_Info", Culture);

        public static string VeryHigh => ResourceManager.GetString("VeryHigh", Culture);

        public static string VeryLow => ResourceManager.GetString("VeryLow", Culture);

        public static string VideoFiles => ResourceManager.GetString("VideoFiles", Culture);

        public static string VideoMergeFileLocationWarning => ResourceManager.GetString("VideoMergeFileLocationWarning", Culture);

        public static string VideoPlayBackGPUAccelInfo => ResourceManager.GetString("VideoPlayBackGPUAccelInfo", Culture);

        public static string VideoSync => ResourceManager.GetString("VideoSync", Culture);

        public static string VideoSyncFile_FileHasNoVideoValidation => ResourceManager.GetString("VideoSyncFile_FileHasNoVideoValidation", Culture);

        public static string vbbAscFileLoadingProgressText => ResourceManager.GetString("vbbAscFileLoadingProgressText", Culture);
    

        public static string About => ResourceManager.GetString("About", Culture);

        public static string AddTest => ResourceManager.GetString("AddTest", Culture);

        public static string AddWorkspace => ResourceManager.GetString("AddWorkspace", Culture);

        public static string Connect => ResourceManager.GetString("Connect", Culture);

        public static string Help => ResourceManager.GetString("Help", Culture);

        public static string Offline => ResourceManager.GetString("Offline", Culture);

        public static string OpenDataFile => ResourceManager.GetString("OpenDataFile", Culture);

        public static string OpenSettings => ResourceManager.GetString("OpenSettings", Culture);

        public static string Pause => ResourceManager.GetString("Pause", Culture);

        public static string SaveSettings => ResourceManager.GetString("SaveSettings", Culture);

        public static string SaveSettingsAs => ResourceManager.GetString("SaveSettingsAs", Culture);

        public static string Start => ResourceManager.GetString("Start", Culture);

        public static string Stop => ResourceManager.GetString("Stop", Culture);
    }
}
