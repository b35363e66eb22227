namespace Melmevo.SetupUI.VBOX4.Properties
{
    /// <summary>
    /// The setup UI's strings (Resources.resx), read in the current UI culture: the names its files use.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.SetupUI.VBOX4.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static string AbdPedestrianTargetSetTrackDirectionInformation => ResourceManager.GetString("AbdPedestrianTargetSetTrackDirectionInformation", Culture);
        internal static string BaudRate => ResourceManager.GetString("BaudRate", Culture);
        internal static string BusName => ResourceManager.GetString("BusName", Culture);
        internal static string CentreOfGravity => ResourceManager.GetString("CentreOfGravity", Culture);
        internal static string ConfigureCanFd1Input => ResourceManager.GetString("ConfigureCanFd1Input", Culture);
        internal static string ConfigureCanFd2Input => ResourceManager.GetString("ConfigureCanFd2Input", Culture);
        internal static string ConfigureCanInput => ResourceManager.GetString("ConfigureCanInput", Culture);
        internal static string DataRate => ResourceManager.GetString("DataRate", Culture);
        internal static string Disabled => ResourceManager.GetString("Disabled", Culture);
        internal static string DontSetTrackDirectionText => ResourceManager.GetString("DontSetTrackDirectionText", Culture);
        internal static string Edit => ResourceManager.GetString("Edit", Culture);
        internal static string Enabled => ResourceManager.GetString("Enabled", Culture);
        internal static string FrontLeft => ResourceManager.GetString("FrontLeft", Culture);
        internal static string FrontRight => ResourceManager.GetString("FrontRight", Culture);
        internal static string FullBusLogging => ResourceManager.GetString("FullBusLogging", Culture);
        internal static string Heading => ResourceManager.GetString("Heading", Culture);
        internal static string Imu04PlusDualAntennaRecommendation => ResourceManager.GetString("Imu04PlusDualAntennaRecommendation", Culture);
        internal static string Information => ResourceManager.GetString("Information", Culture);
        internal static string KiloBitsPerSecondAbrv => ResourceManager.GetString("KiloBitsPerSecondAbrv", Culture);
        internal static string LocalCoOrdinateSetTrackDirectionInformation => ResourceManager.GetString("LocalCoOrdinateSetTrackDirectionInformation", Culture);
        internal static string LoggingCanPassThroughToolTipItem => ResourceManager.GetString("LoggingCanPassThroughToolTipItem", Culture);
        internal static string LoggingLogConditionToolTipItem => ResourceManager.GetString("LoggingLogConditionToolTipItem", Culture);
        internal static string LoggingSentOverSerialToolTipItem => ResourceManager.GetString("LoggingSentOverSerialToolTipItem", Culture);
        internal static string LoggingToolTipFormatOneItem => ResourceManager.GetString("LoggingToolTipFormatOneItem", Culture);
        internal static string LoggingToolTipFormatThreeItems => ResourceManager.GetString("LoggingToolTipFormatThreeItems", Culture);
        internal static string LoggingToolTipFormatTwoItems => ResourceManager.GetString("LoggingToolTipFormatTwoItems", Culture);
        internal static string NotSet => ResourceManager.GetString("NotSet", Culture);
        internal static string OutputRate => ResourceManager.GetString("OutputRate", Culture);
        internal static string RearLeft => ResourceManager.GetString("RearLeft", Culture);
        internal static string RearRight => ResourceManager.GetString("RearRight", Culture);
        internal static string RobotRestrictionNoRtk => ResourceManager.GetString("RobotRestrictionNoRtk", Culture);
        internal static string RobotRestrictionNoSerialImu => ResourceManager.GetString("RobotRestrictionNoSerialImu", Culture);
        internal static string RobotRestrictionWithCanHub => ResourceManager.GetString("RobotRestrictionWithCanHub", Culture);
        internal static string RobotSelectionsHaveBeenLimited => ResourceManager.GetString("RobotSelectionsHaveBeenLimited", Culture);
        internal static string RtkFixed => ResourceManager.GetString("RtkFixed", Culture);
        internal static string RtkNotFixed => ResourceManager.GetString("RtkNotFixed", Culture);
        internal static string SelectedChannels => ResourceManager.GetString("SelectedChannels", Culture);
        internal static string SendOverCanDisabledBecauseOfNotLoggingToolTip => ResourceManager.GetString("SendOverCanDisabledBecauseOfNotLoggingToolTip", Culture);
        internal static string SendOverSerialDisabledBecauseOfNotLoggingToolTip => ResourceManager.GetString("SendOverSerialDisabledBecauseOfNotLoggingToolTip", Culture);
        internal static string SendOverSerialSentByDefaultToolTip => ResourceManager.GetString("SendOverSerialSentByDefaultToolTip", Culture);
        internal static string SerialImuRequiredForImuIntegration => ResourceManager.GetString("SerialImuRequiredForImuIntegration", Culture);
        internal static string SlipOffsets => ResourceManager.GetString("SlipOffsets", Culture);
        internal static string SlipOffsetsGeneratedByDualAntenna => ResourceManager.GetString("SlipOffsetsGeneratedByDualAntenna", Culture);
        internal static string SlipOffsetsGeneratedByImu => ResourceManager.GetString("SlipOffsetsGeneratedByImu", Culture);
        internal static string Termination => ResourceManager.GetString("Termination", Culture);
        internal static string TrackDirection => ResourceManager.GetString("TrackDirection", Culture);
        internal static string VehicleBaudRate => ResourceManager.GetString("VehicleBaudRate", Culture);
        internal static string UnitDescription => ResourceManager.GetString("UnitDescription", Culture);
    }
}
