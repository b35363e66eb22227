namespace Melmevo.SetupUI.VBOX3iv2.Properties
{
    /// <summary>
    /// The setup UI's strings (Resources.resx), read in the current UI culture: the names its files use.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.SetupUI.VBOX3iv2.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static string AllConfiguredChannelsLogged => ResourceManager.GetString("AllConfiguredChannelsLogged", Culture);
        internal static string Calibrating => ResourceManager.GetString("Calibrating", Culture);
        internal static string CanChannelsAdded => ResourceManager.GetString("CanChannelsAdded", Culture);
        internal static string CanHubNotFound => ResourceManager.GetString("CanHubNotFound", Culture);
        internal static string CanPassThrough => ResourceManager.GetString("CanPassThrough", Culture);
        internal static string Channel => ResourceManager.GetString("Channel", Culture);
        internal static string ChannelMustBeEnabledInOrderToBeSentOverSerial => ResourceManager.GetString("ChannelMustBeEnabledInOrderToBeSentOverSerial", Culture);
        internal static string ChannelsUnavailableVci1SetToOutput => ResourceManager.GetString("ChannelsUnavailableVci1SetToOutput", Culture);
        internal static string ChannelsUnavailableVci2SetToOutput => ResourceManager.GetString("ChannelsUnavailableVci2SetToOutput", Culture);
        internal static string ConfigureAnalogSignalsToBeLoggedByTheVbox => ResourceManager.GetString("ConfigureAnalogSignalsToBeLoggedByTheVbox", Culture);
        internal static string ConfigureCanChannelDataToBeLoggedByTheVbox => ResourceManager.GetString("ConfigureCanChannelDataToBeLoggedByTheVbox", Culture);
        internal static string Configured => ResourceManager.GetString("Configured", Culture);
        internal static string Confirmation => ResourceManager.GetString("Confirmation", Culture);
        internal static string DgpMovingBaseRoversHint => ResourceManager.GetString("DgpMovingBaseRoversHint", Culture);
        internal static string DgpsCmrHint => ResourceManager.GetString("DgpsCmrHint", Culture);
        internal static string DgpsMovingBaseBaseHint => ResourceManager.GetString("DgpsMovingBaseBaseHint", Culture);
        internal static string DgpsNoneHint => ResourceManager.GetString("DgpsNoneHint", Culture);
        internal static string DgpsNtripHint => ResourceManager.GetString("DgpsNtripHint", Culture);
        internal static string DgpsRtcmHint => ResourceManager.GetString("DgpsRtcmHint", Culture);
        internal static string DgpsRtcmV3Hint => ResourceManager.GetString("DgpsRtcmV3Hint", Culture);
        internal static string DgpsSbasHint => ResourceManager.GetString("DgpsSbasHint", Culture);
        internal static string Disabled => ResourceManager.GetString("Disabled", Culture);
        internal static string DualAntenna_Disabled => ResourceManager.GetString("DualAntenna_Disabled", Culture);
        internal static string DualAntenna_Enabled => ResourceManager.GetString("DualAntenna_Enabled", Culture);
        internal static string Enabled => ResourceManager.GetString("Enabled", Culture);
        internal static string EnabledChannelsMustHaveUniqueNames => ResourceManager.GetString("EnabledChannelsMustHaveUniqueNames", Culture);
        internal static string EnabledPairedChannelsLoggedAndAvailableToMfd => ResourceManager.GetString("EnabledPairedChannelsLoggedAndAvailableToMfd", Culture);
        internal static string HardwareCode => ResourceManager.GetString("HardwareCode", Culture);
        internal static string IdentifierInUseInFollowingGroups => ResourceManager.GetString("IdentifierInUseInFollowingGroups", Culture);
        internal static string Information => ResourceManager.GetString("Information", Culture);
        internal static string LogCondition => ResourceManager.GetString("LogCondition", Culture);
        internal static string Mode => ResourceManager.GetString("Mode", Culture);
        internal static string NameCannotBeEmpty => ResourceManager.GetString("NameCannotBeEmpty", Culture);
        internal static string NoChannelsEnabledWarning => ResourceManager.GetString("NoChannelsEnabledWarning", Culture);
        internal static string NoGyroRatesHaveBeenEnabled => ResourceManager.GetString("NoGyroRatesHaveBeenEnabled", Culture);
        internal static string NotAllGyroRatesHaveBeenEnabled => ResourceManager.GetString("NotAllGyroRatesHaveBeenEnabled", Culture);
        internal static string NotCalibrated => ResourceManager.GetString("NotCalibrated", Culture);
        internal static string NotConfigured => ResourceManager.GetString("NotConfigured", Culture);
        internal static string NotFound => ResourceManager.GetString("NotFound", Culture);
        internal static string NotSet => ResourceManager.GetString("NotSet", Culture);
        internal static string Output => ResourceManager.GetString("Output", Culture);
        internal static string RemainStationaryForFiveSeconds => ResourceManager.GetString("RemainStationaryForFiveSeconds", Culture);
        internal static string RemoveFileFromList => ResourceManager.GetString("RemoveFileFromList", Culture);
        internal static string RobotBlend => ResourceManager.GetString("RobotBlend", Culture);
        internal static string SelectedChannelPairs => ResourceManager.GetString("SelectedChannelPairs", Culture);
        internal static string SelectedChannelsMustHaveUniqueNames => ResourceManager.GetString("SelectedChannelsMustHaveUniqueNames", Culture);
        internal static string SelectedPairedChannelsAvailableToMfdAllChannelsExceptSerialNumberLogged => ResourceManager.GetString("SelectedPairedChannelsAvailableToMfdAllChannelsExceptSerialNumberLogged", Culture);
        internal static string SelectedPairedChannelsAvailableToMfdAllChannelsLogged => ResourceManager.GetString("SelectedPairedChannelsAvailableToMfdAllChannelsLogged", Culture);
        internal static string SelectedSerialChannels => ResourceManager.GetString("SelectedSerialChannels", Culture);
        internal static string SendOverSerialDisabledDueToTheFollowing => ResourceManager.GetString("SendOverSerialDisabledDueToTheFollowing", Culture);
        internal static string SendOverSerialLimitReached => ResourceManager.GetString("SendOverSerialLimitReached", Culture);
        internal static string SendToMfdDisabledDueToTheFollowing => ResourceManager.GetString("SendToMfdDisabledDueToTheFollowing", Culture);
        internal static string SendToMfdLimitReached => ResourceManager.GetString("SendToMfdLimitReached", Culture);
        internal static string Separation => ResourceManager.GetString("Separation", Culture);
        internal static string SerialSelectionDoesNotImpactSelectedChannelLimit => ResourceManager.GetString("SerialSelectionDoesNotImpactSelectedChannelLimit", Culture);
        internal static string ShouldBePerformedWhilstStationary => ResourceManager.GetString("ShouldBePerformedWhilstStationary", Culture);
        internal static string TransmittedAdasIdentifiers => ResourceManager.GetString("TransmittedAdasIdentifiers", Culture);
        internal static string TransmittedIdentifiers => ResourceManager.GetString("TransmittedIdentifiers", Culture);
        internal static string TransmittedImuIdentifiers => ResourceManager.GetString("TransmittedImuIdentifiers", Culture);
        internal static string VBox3iAdasNtripInfo => ResourceManager.GetString("VBox3iAdasNtripInfo", Culture);
        internal static string WheelSpeedInput => ResourceManager.GetString("WheelSpeedInput", Culture);
    }
}
