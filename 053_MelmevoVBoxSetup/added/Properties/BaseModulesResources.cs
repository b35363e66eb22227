namespace Melmevo.VBox.Setup.Properties
{
    /// <summary>
    /// Strings shared by the set-up program's module bases and the device modules, read from
    /// BaseModulesResources.resx in the current UI culture.
    /// </summary>
    public partial class BaseModulesResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal BaseModulesResources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBox.Setup.Properties.BaseModulesResources", typeof(BaseModulesResources).Assembly));

        public static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string ADC02Modules => ResourceManager.GetString("ADC02Modules", resourceCulture);

        public static string ADC03Modules => ResourceManager.GetString("ADC03Modules", resourceCulture);

        public static string Adas => ResourceManager.GetString("Adas", resourceCulture);

        public static string AdasCan_Lines => ResourceManager.GetString("AdasCan_Lines", resourceCulture);

        public static string AdasCan_RemoteVboxSubjectToTarget => ResourceManager.GetString("AdasCan_RemoteVboxSubjectToTarget", resourceCulture);

        public static string AdasCan_RemoteVboxTarget => ResourceManager.GetString("AdasCan_RemoteVboxTarget", resourceCulture);

        public static string AdasCan_SignPost => ResourceManager.GetString("AdasCan_SignPost", resourceCulture);

        public static string AdasCan_StaticTarget => ResourceManager.GetString("AdasCan_StaticTarget", resourceCulture);

        public static string AdasMode => ResourceManager.GetString("AdasMode", resourceCulture);

        public static string AdasSettingsError => ResourceManager.GetString("AdasSettingsError", resourceCulture);

        public static string AdasSetupSentToAllTargets => ResourceManager.GetString("AdasSetupSentToAllTargets", resourceCulture);

        public static string AdasSetupSentToTargetX => ResourceManager.GetString("AdasSetupSentToTargetX", resourceCulture);

        public static string AdasTargetModeSummary => ResourceManager.GetString("AdasTargetModeSummary", resourceCulture);

        public static string Adas_CircuitLine => ResourceManager.GetString("Adas_CircuitLine", resourceCulture);

        public static string Adas_CircuitLines => ResourceManager.GetString("Adas_CircuitLines", resourceCulture);

        public static string Adas_DataAtTargetEnabled => ResourceManager.GetString("Adas_DataAtTargetEnabled", resourceCulture);

        public static string Adas_Line => ResourceManager.GetString("Adas_Line", resourceCulture);

        public static string Adas_Lines => ResourceManager.GetString("Adas_Lines", resourceCulture);

        public static string Adas_SignPost => ResourceManager.GetString("Adas_SignPost", resourceCulture);

        public static string Adas_SignPosts => ResourceManager.GetString("Adas_SignPosts", resourceCulture);

        public static string Adas_SmoothingDistance => ResourceManager.GetString("Adas_SmoothingDistance", resourceCulture);

        public static string Adas_SpeedThreshold => ResourceManager.GetString("Adas_SpeedThreshold", resourceCulture);

        public static string Adas_StaticTarget => ResourceManager.GetString("Adas_StaticTarget", resourceCulture);

        public static string Adas_StaticTargets => ResourceManager.GetString("Adas_StaticTargets", resourceCulture);

        public static string Adas_VboxTarget => ResourceManager.GetString("Adas_VboxTarget", resourceCulture);

        public static string Adas_VboxTargets => ResourceManager.GetString("Adas_VboxTargets", resourceCulture);

        public static string AltitudeWGS84 => ResourceManager.GetString("AltitudeWGS84", resourceCulture);

        public static string And => ResourceManager.GetString("And", resourceCulture);

        public static string BaudRate => ResourceManager.GetString("BaudRate", resourceCulture);

        public static string BrakeDistance => ResourceManager.GetString("BrakeDistance", resourceCulture);

        public static string BusLoadCanBeReducedByIncreasingBaudRateOrDecreasingNumberOfOutputIds => ResourceManager.GetString("BusLoadCanBeReducedByIncreasingBaudRateOrDecreasingNumberOfOutputIds", resourceCulture);

        public static string CalibrationComplete => ResourceManager.GetString("CalibrationComplete", resourceCulture);

        public static string Can => ResourceManager.GetString("Can", resourceCulture);

        public static string CanBusExceedsRecommendedPercentage => ResourceManager.GetString("CanBusExceedsRecommendedPercentage", resourceCulture);

        public static string CanBusMayBecomeUnstableAndSamplesMayBeLost => ResourceManager.GetString("CanBusMayBecomeUnstableAndSamplesMayBeLost", resourceCulture);

        public static string CanDataWillBeTransmittedOnVci2PortOfCanHub => ResourceManager.GetString("CanDataWillBeTransmittedOnVci2PortOfCanHub", resourceCulture);

        public static string CanDelayFixedDueToImuKalmanFilter => ResourceManager.GetString("CanDelayFixedDueToImuKalmanFilter", resourceCulture);

        public static string CanHubErrorUnableToCommunicateWithModules => ResourceManager.GetString("CanHubErrorUnableToCommunicateWithModules", resourceCulture);

        public static string CanHubNotDetected => ResourceManager.GetString("CanHubNotDetected", resourceCulture);

        public static string CanHubNotFound => ResourceManager.GetString("CanHubNotFound", resourceCulture);

        public static string CanHubPortType_Can1 => ResourceManager.GetString("CanHubPortType_Can1", resourceCulture);

        public static string CanHubPortType_Can2 => ResourceManager.GetString("CanHubPortType_Can2", resourceCulture);

        public static string CanHubPortType_Vci1 => ResourceManager.GetString("CanHubPortType_Vci1", resourceCulture);

        public static string CanHubPortType_Vci2 => ResourceManager.GetString("CanHubPortType_Vci2", resourceCulture);

        public static string CanHubSettingsIncompatibleWithVBOX => ResourceManager.GetString("CanHubSettingsIncompatibleWithVBOX", resourceCulture);

        public static string CanInput => ResourceManager.GetString("CanInput", resourceCulture);

        public static string CancelWillLoseAllDataDoYouWantToProceed => ResourceManager.GetString("CancelWillLoseAllDataDoYouWantToProceed", resourceCulture);

        public static string ClearRamConfirmation => ResourceManager.GetString("ClearRamConfirmation", resourceCulture);

        public static string ClearRamError => ResourceManager.GetString("ClearRamError", resourceCulture);

        public static string CompactFlashBuffer => ResourceManager.GetString("CompactFlashBuffer", resourceCulture);

        public static string CompleteSurvey => ResourceManager.GetString("CompleteSurvey", resourceCulture);

        public static string ConfigurationFileLoaded => ResourceManager.GetString("ConfigurationFileLoaded", resourceCulture);

        public static string ConfigurationFileSaved => ResourceManager.GetString("ConfigurationFileSaved", resourceCulture);

        public static string ConfigurationInvalidForCanHub => ResourceManager.GetString("ConfigurationInvalidForCanHub", resourceCulture);

        public static string Confirmation => ResourceManager.GetString("Confirmation", resourceCulture);

        public static string ContactMelmevoIfProblemPersists => ResourceManager.GetString("ContactMelmevoIfProblemPersists", resourceCulture);

        public static string ContinueQuery => ResourceManager.GetString("ContinueQuery", resourceCulture);

        public static string Data => ResourceManager.GetString("Data", resourceCulture);

        public static string DefaultBaudRate_Custom => ResourceManager.GetString("DefaultBaudRate_Custom", resourceCulture);

        public static string DefaultBaudRate_FiveHundredKHz => ResourceManager.GetString("DefaultBaudRate_FiveHundredKHz", resourceCulture);

        public static string DefaultBaudRate_OneHundredTwentyFiveKHz => ResourceManager.GetString("DefaultBaudRate_OneHundredTwentyFiveKHz", resourceCulture);

        public static string DefaultBaudRate_OneMHz => ResourceManager.GetString("DefaultBaudRate_OneMHz", resourceCulture);

        public static string DefaultBaudRate_TwoHundredFiftyKHz => ResourceManager.GetString("DefaultBaudRate_TwoHundredFiftyKHz", resourceCulture);

        public static string Degrees => ResourceManager.GetString("Degrees", resourceCulture);

        public static string DeleteCanSettingsDescription => ResourceManager.GetString("DeleteCanSettingsDescription", resourceCulture);

        public static string Dgps => ResourceManager.GetString("Dgps", resourceCulture);

        public static string DgpsModeNotLoaded => ResourceManager.GetString("DgpsModeNotLoaded", resourceCulture);

        public static string DisableDualAntennaModeNow => ResourceManager.GetString("DisableDualAntennaModeNow", resourceCulture);

        public static string DisableImuIntegrationBeforeChangingDynamicsMode => ResourceManager.GetString("DisableImuIntegrationBeforeChangingDynamicsMode", resourceCulture);

        public static string Disabled => ResourceManager.GetString("Disabled", resourceCulture);

        public static string Distance => ResourceManager.GetString("Distance", resourceCulture);

        public static string DoYouWantToContinue => ResourceManager.GetString("DoYouWantToContinue", resourceCulture);

        public static string DownloadFirstQuery => ResourceManager.GetString("DownloadFirstQuery", resourceCulture);

        public static string EnableCanDataWarning => ResourceManager.GetString("EnableCanDataWarning", resourceCulture);

        public static string EnableDualAntennaModeNow => ResourceManager.GetString("EnableDualAntennaModeNow", resourceCulture);

        public static string EnableImuKalmanFilterChannels => ResourceManager.GetString("EnableImuKalmanFilterChannels", resourceCulture);

        public static string EnableLoggingAdasChannels => ResourceManager.GetString("EnableLoggingAdasChannels", resourceCulture);

        public static string EnableLoggingDualAntennaChannels => ResourceManager.GetString("EnableLoggingDualAntennaChannels", resourceCulture);

        public static string EnableModuleChannelsForCanOutput => ResourceManager.GetString("EnableModuleChannelsForCanOutput", resourceCulture);

        public static string Enabled => ResourceManager.GetString("Enabled", resourceCulture);

        public static string EndSpeedCannotExceeedStartSpeed => ResourceManager.GetString("EndSpeedCannotExceeedStartSpeed", resourceCulture);

        public static string EngineType => ResourceManager.GetString("EngineType", resourceCulture);

        public static string ErrorCalibratingUnit => ResourceManager.GetString("ErrorCalibratingUnit", resourceCulture);

        public static string ErrorDisablingDualAntennaMode => ResourceManager.GetString("ErrorDisablingDualAntennaMode", resourceCulture);

        public static string ErrorEnablingDualAntennaMode => ResourceManager.GetString("ErrorEnablingDualAntennaMode", resourceCulture);

        public static string ErrorSavingConfigurationFile => ResourceManager.GetString("ErrorSavingConfigurationFile", resourceCulture);

        public static string ErrorSendingABDPedestrianSetupToTarget => ResourceManager.GetString("ErrorSendingABDPedestrianSetupToTarget", resourceCulture);

        public static string ErrorSendingAdasSetupToAllTargets => ResourceManager.GetString("ErrorSendingAdasSetupToAllTargets", resourceCulture);

        public static string ErrorSendingAdasSetupToTargetX => ResourceManager.GetString("ErrorSendingAdasSetupToTargetX", resourceCulture);

        public static string ErrorSendingAdasSetupToTargets => ResourceManager.GetString("ErrorSendingAdasSetupToTargets", resourceCulture);

        public static string ErrorSendingAdasSetupToTargetsCheckRadioCommunications => ResourceManager.GetString("ErrorSendingAdasSetupToTargetsCheckRadioCommunications", resourceCulture);

        public static string ErrorWritingToUnitTryAgain => ResourceManager.GetString("ErrorWritingToUnitTryAgain", resourceCulture);

        public static string ExitSetupAndPowerCycle => ResourceManager.GetString("ExitSetupAndPowerCycle", resourceCulture);

        public static string FIM02Modules => ResourceManager.GetString("FIM02Modules", resourceCulture);

        public static string FIM03Modules => ResourceManager.GetString("FIM03Modules", resourceCulture);

        public static string FailedToSwitchMelmevoBus => ResourceManager.GetString("FailedToSwitchMelmevoBus", resourceCulture);

        public static string FailedToUnlockUnit => ResourceManager.GetString("FailedToUnlockUnit", resourceCulture);

        public static string FileContainsLocalDatumWhichWillBeLost => ResourceManager.GetString("FileContainsLocalDatumWhichWillBeLost", resourceCulture);

        public static string FileDoesNotContainAnyValidData => ResourceManager.GetString("FileDoesNotContainAnyValidData", resourceCulture);

        public static string FileNotFound => ResourceManager.GetString("FileNotFound", resourceCulture);

        public static string FirmwareDoesNotSupportCanHubPleaseUpgrade => ResourceManager.GetString("FirmwareDoesNotSupportCanHubPleaseUpgrade", resourceCulture);

        public static string FirmwareVersion => ResourceManager.GetString("FirmwareVersion", resourceCulture);

        public static string FlowRate1 => ResourceManager.GetString("FlowRate1", resourceCulture);

        public static string FlowRate2 => ResourceManager.GetString("FlowRate2", resourceCulture);

        public static string FrequencyRange => ResourceManager.GetString("FrequencyRange", resourceCulture);

        public static string FuelUnitsGallonUK => ResourceManager.GetString("FuelUnitsGallonUK", resourceCulture);

        public static string FuelUnitsGallonUS => ResourceManager.GetString("FuelUnitsGallonUS", resourceCulture);

        public static string FuelUnitsLitres => ResourceManager.GetString("FuelUnitsLitres", resourceCulture);

        public static string GallonPerHourUK => ResourceManager.GetString("GallonPerHourUK", resourceCulture);

        public static string GallonPerHourUS => ResourceManager.GetString("GallonPerHourUS", resourceCulture);

        public static string GallonUKPer100Miles => ResourceManager.GetString("GallonUKPer100Miles", resourceCulture);

        public static string GallonUSPer100Miles => ResourceManager.GetString("GallonUSPer100Miles", resourceCulture);

        public static string GlonassSatellites => ResourceManager.GetString("GlonassSatellites", resourceCulture);

        public static string GpsEngineNotRecognised => ResourceManager.GetString("GpsEngineNotRecognised", resourceCulture);

        public static string GpsSatellites => ResourceManager.GetString("GpsSatellites", resourceCulture);

        public static string HardwareVersion => ResourceManager.GetString("HardwareVersion", resourceCulture);

        public static string Heading => ResourceManager.GetString("Heading", resourceCulture);

        public static string Height => ResourceManager.GetString("Height", resourceCulture);

        public static string Hertz => ResourceManager.GetString("Hertz", resourceCulture);

        public static string HighSpeedLoggingSummary => ResourceManager.GetString("HighSpeedLoggingSummary", resourceCulture);

        public static string Imu => ResourceManager.GetString("Imu", resourceCulture);

        public static string ImuAttitude => ResourceManager.GetString("ImuAttitude", resourceCulture);

        public static string ImuFilterLogRateMessage => ResourceManager.GetString("ImuFilterLogRateMessage", resourceCulture);

        public static string ImuIntegrationRequiresHighDynamicsModeWarning => ResourceManager.GetString("ImuIntegrationRequiresHighDynamicsModeWarning", resourceCulture);

        public static string ImuModules => ResourceManager.GetString("ImuModules", resourceCulture);

        public static string ImuRoofMountEnabledNotSetNoIMU04 => ResourceManager.GetString("ImuRoofMountEnabledNotSetNoIMU04", resourceCulture);

        public static string ImuStaticInitialisation => ResourceManager.GetString("ImuStaticInitialisation", resourceCulture);

        public static string InTestMode => ResourceManager.GetString("InTestMode", resourceCulture);

        public static string IncompatibleCanHubFirmwareDetected => ResourceManager.GetString("IncompatibleCanHubFirmwareDetected", resourceCulture);

        public static string Information => ResourceManager.GetString("Information", resourceCulture);

        public static string KalmanFilterHasBeenReset => ResourceManager.GetString("KalmanFilterHasBeenReset", resourceCulture);

        public static string KalmanFilterInitialisationRequired => ResourceManager.GetString("KalmanFilterInitialisationRequired", resourceCulture);

        public static string Kbps => ResourceManager.GetString("Kbps", resourceCulture);

        public static string KilometresPerHour => ResourceManager.GetString("KilometresPerHour", resourceCulture);

        public static string KilometresPerLitre => ResourceManager.GetString("KilometresPerLitre", resourceCulture);

        public static string Knots => ResourceManager.GetString("Knots", resourceCulture);

        public static string Lane1 => ResourceManager.GetString("Lane1", resourceCulture);

        public static string Lane2 => ResourceManager.GetString("Lane2", resourceCulture);

        public static string Lane3 => ResourceManager.GetString("Lane3", resourceCulture);

        public static string LastWeek => ResourceManager.GetString("LastWeek", resourceCulture);

        public static string LateralAcceleration => ResourceManager.GetString("LateralAcceleration", resourceCulture);

        public static string Latitude => ResourceManager.GetString("Latitude", resourceCulture);

        public static string LitresPer100Kilometres => ResourceManager.GetString("LitresPer100Kilometres", resourceCulture);

        public static string LitresPerHour => ResourceManager.GetString("LitresPerHour", resourceCulture);

        public static string LogRateNormalOperation => ResourceManager.GetString("LogRateNormalOperation", resourceCulture);

        public static string LogSettingsHaveChanged => ResourceManager.GetString("LogSettingsHaveChanged", resourceCulture);

        public static string Logging => ResourceManager.GetString("Logging", resourceCulture);

        public static string LoggingExceedsMaximumThreshold => ResourceManager.GetString("LoggingExceedsMaximumThreshold", resourceCulture);

        public static string LoggingState => ResourceManager.GetString("LoggingState", resourceCulture);

        public static string Longitude => ResourceManager.GetString("Longitude", resourceCulture);

        public static string LongitudinalAcceleration => ResourceManager.GetString("LongitudinalAcceleration", resourceCulture);

        public static string Metres => ResourceManager.GetString("Metres", resourceCulture);

        public static string MetresPerSecond => ResourceManager.GetString("MetresPerSecond", resourceCulture);

        public static string MfdInvalidDataInAccelDecelSection => ResourceManager.GetString("MfdInvalidDataInAccelDecelSection", resourceCulture);

        public static string MfdInvalidDataInConfigSection => ResourceManager.GetString("MfdInvalidDataInConfigSection", resourceCulture);

        public static string MfdInvalidDataInDisplaySection => ResourceManager.GetString("MfdInvalidDataInDisplaySection", resourceCulture);

        public static string MfdInvalidDataInEepromSection => ResourceManager.GetString("MfdInvalidDataInEepromSection", resourceCulture);

        public static string MfdInvalidDataInPreSetSection => ResourceManager.GetString("MfdInvalidDataInPreSetSection", resourceCulture);

        public static string MfdInvalidDataInSplitsSection => ResourceManager.GetString("MfdInvalidDataInSplitsSection", resourceCulture);

        public static string MfdInvalidDataInTargetSection => ResourceManager.GetString("MfdInvalidDataInTargetSection", resourceCulture);

        public static string MfdInvalidVersionInformation => ResourceManager.GetString("MfdInvalidVersionInformation", resourceCulture);

        public static string MfdParameterListDifferent => ResourceManager.GetString("MfdParameterListDifferent", resourceCulture);

        public static string MfdUnableToUpdateParameters => ResourceManager.GetString("MfdUnableToUpdateParameters", resourceCulture);

        public static string MilesPerGallonUK => ResourceManager.GetString("MilesPerGallonUK", resourceCulture);

        public static string MilesPerGallonUS => ResourceManager.GetString("MilesPerGallonUS", resourceCulture);

        public static string MiniInputModule => ResourceManager.GetString("MiniInputModule", resourceCulture);

        public static string Mode => ResourceManager.GetString("Mode", resourceCulture);

        public static string ModuleNotConfiguredFromRcfFile => ResourceManager.GetString("ModuleNotConfiguredFromRcfFile", resourceCulture);

        public static string ModuleNotFound => ResourceManager.GetString("ModuleNotFound", resourceCulture);

        public static string ModuleSettingsChangedDoYouWantToRescan => ResourceManager.GetString("ModuleSettingsChangedDoYouWantToRescan", resourceCulture);

        public static string Modules => ResourceManager.GetString("Modules", resourceCulture);

        public static string ModulesNotFound => ResourceManager.GetString("ModulesNotFound", resourceCulture);

        public static string NotFound => ResourceManager.GetString("NotFound", resourceCulture);

        public static string NotUsed => ResourceManager.GetString("NotUsed", resourceCulture);

        public static string OK => ResourceManager.GetString("OK", resourceCulture);

        public static string Off => ResourceManager.GetString("Off", resourceCulture);

        public static string Older => ResourceManager.GetString("Older", resourceCulture);

        public static string Output => ResourceManager.GetString("Output", resourceCulture);

        public static string OutputRate => ResourceManager.GetString("OutputRate", resourceCulture);

        public static string Pinned => ResourceManager.GetString("Pinned", resourceCulture);

        public static string PitchLevelCalibration => ResourceManager.GetString("PitchLevelCalibration", resourceCulture);

        public static string PleaseSelectRequiredChannelsToLog => ResourceManager.GetString("PleaseSelectRequiredChannelsToLog", resourceCulture);

        public static string PleaseSelectSerPortTermination => ResourceManager.GetString("PleaseSelectSerPortTermination", resourceCulture);

        public static string PleaseSelectVciCanBaudRate => ResourceManager.GetString("PleaseSelectVciCanBaudRate", resourceCulture);

        public static string PleaseTryAgain => ResourceManager.GetString("PleaseTryAgain", resourceCulture);

        public static string PleaseUpgradeCanHubFirmware => ResourceManager.GetString("PleaseUpgradeCanHubFirmware", resourceCulture);

        public static string PortClosed => ResourceManager.GetString("PortClosed", resourceCulture);

        public static string PowerCycleUnit => ResourceManager.GetString("PowerCycleUnit", resourceCulture);

        public static string ProcessorLoadingExceeds100Percent => ResourceManager.GetString("ProcessorLoadingExceeds100Percent", resourceCulture);

        public static string RS232Port => ResourceManager.GetString("RS232Port", resourceCulture);

        public static string RamNeedsToBeCleared => ResourceManager.GetString("RamNeedsToBeCleared", resourceCulture);

        public static string RcfModuleSettingsNotAppled => ResourceManager.GetString("RcfModuleSettingsNotAppled", resourceCulture);

        public static string Revision => ResourceManager.GetString("Revision", resourceCulture);

        public static string RobotSelectionIncomplete => ResourceManager.GetString("RobotSelectionIncomplete", resourceCulture);

        public static string RollLevelCalibration => ResourceManager.GetString("RollLevelCalibration", resourceCulture);

        public static string RoofMount => ResourceManager.GetString("RoofMount", resourceCulture);

        public static string RoofMountOptionsNotLoaded => ResourceManager.GetString("RoofMountOptionsNotLoaded", resourceCulture);

        public static string Satellites => ResourceManager.GetString("Satellites", resourceCulture);

        public static string SaveAndContinue => ResourceManager.GetString("SaveAndContinue", resourceCulture);

        public static string SaveConfigurationToolTip => ResourceManager.GetString("SaveConfigurationToolTip", resourceCulture);

        public static string SavedFile => ResourceManager.GetString("SavedFile", resourceCulture);

        public static string Seconds => ResourceManager.GetString("Seconds", resourceCulture);

        public static string SelectingYesWillWriteCanModuleSettingsToUnits => ResourceManager.GetString("SelectingYesWillWriteCanModuleSettingsToUnits", resourceCulture);

        public static string SendOverSerial => ResourceManager.GetString("SendOverSerial", resourceCulture);

        public static string SendOverSerialLimitReached => ResourceManager.GetString("SendOverSerialLimitReached", resourceCulture);

        public static string SendToMfd => ResourceManager.GetString("SendToMfd", resourceCulture);

        public static string SendToMfdChannelLimitReached => ResourceManager.GetString("SendToMfdChannelLimitReached", resourceCulture);

        public static string SerialImu => ResourceManager.GetString("SerialImu", resourceCulture);

        public static string SerialNumber => ResourceManager.GetString("SerialNumber", resourceCulture);

        public static string SerialOutput100HzWarningMessage => ResourceManager.GetString("SerialOutput100HzWarningMessage", resourceCulture);

        public static string SerialOutput50HzWarningMessage => ResourceManager.GetString("SerialOutput50HzWarningMessage", resourceCulture);

        public static string SerialOutputWarningMessage => ResourceManager.GetString("SerialOutputWarningMessage", resourceCulture);

        public static string SetCanBusConfigurationNow => ResourceManager.GetString("SetCanBusConfigurationNow", resourceCulture);

        public static string SetupSentToAbdPedestrianTarget => ResourceManager.GetString("SetupSentToAbdPedestrianTarget", resourceCulture);

        public static string Shape => ResourceManager.GetString("Shape", resourceCulture);

        public static string SoftwareVersion => ResourceManager.GetString("SoftwareVersion", resourceCulture);

        public static string Speed => ResourceManager.GetString("Speed", resourceCulture);

        public static string Split => ResourceManager.GetString("Split", resourceCulture);

        public static string StartFinish => ResourceManager.GetString("StartFinish", resourceCulture);

        public static string StartGpsEngineError => ResourceManager.GetString("StartGpsEngineError", resourceCulture);

        public static string StartSpeedCannotExceedEndSpeed => ResourceManager.GetString("StartSpeedCannotExceedEndSpeed", resourceCulture);

        public static string Subject => ResourceManager.GetString("Subject", resourceCulture);

        public static string TC8Modules => ResourceManager.GetString("TC8Modules", resourceCulture);

        public static string Target => ResourceManager.GetString("Target", resourceCulture);

        public static string Target1 => ResourceManager.GetString("Target1", resourceCulture);

        public static string Target2 => ResourceManager.GetString("Target2", resourceCulture);

        public static string Target3 => ResourceManager.GetString("Target3", resourceCulture);

        public static string Terminated => ResourceManager.GetString("Terminated", resourceCulture);

        public static string Termination => ResourceManager.GetString("Termination", resourceCulture);

        public static string TheFollowingUnitsFailedToCalibrate => ResourceManager.GetString("TheFollowingUnitsFailedToCalibrate", resourceCulture);

        public static string ThisWeek => ResourceManager.GetString("ThisWeek", resourceCulture);

        public static string Threshold => ResourceManager.GetString("Threshold", resourceCulture);

        public static string TimeSinceMidnight => ResourceManager.GetString("TimeSinceMidnight", resourceCulture);

        public static string Today => ResourceManager.GetString("Today", resourceCulture);

        public static string TooManyTargetsDefined => ResourceManager.GetString("TooManyTargetsDefined", resourceCulture);

        public static string TransmitLinesToTargetViaRadioWarning => ResourceManager.GetString("TransmitLinesToTargetViaRadioWarning", resourceCulture);

        public static string TriggerEventTime => ResourceManager.GetString("TriggerEventTime", resourceCulture);

        public static string TrueHeadingAlignmentCalibration => ResourceManager.GetString("TrueHeadingAlignmentCalibration", resourceCulture);

        public static string UnableToEnableCanFilter => ResourceManager.GetString("UnableToEnableCanFilter", resourceCulture);

        public static string UnableToEnterHandshakeMode => ResourceManager.GetString("UnableToEnterHandshakeMode", resourceCulture);

        public static string UnableToExitHandshakeMode => ResourceManager.GetString("UnableToExitHandshakeMode", resourceCulture);

        public static string UnableToLoadConfigurationFile => ResourceManager.GetString("UnableToLoadConfigurationFile", resourceCulture);

        public static string UnableToLogAllChannels => ResourceManager.GetString("UnableToLogAllChannels", resourceCulture);

        public static string Unavailable => ResourceManager.GetString("Unavailable", resourceCulture);

        public static string UnitDoesNotSupportRcfFiles => ResourceManager.GetString("UnitDoesNotSupportRcfFiles", resourceCulture);

        public static string UnitIsBusy => ResourceManager.GetString("UnitIsBusy", resourceCulture);

        public static string UnitType => ResourceManager.GetString("UnitType", resourceCulture);

        public static string UnitUpdateComplete => ResourceManager.GetString("UnitUpdateComplete", resourceCulture);

        public static string Unterminated => ResourceManager.GetString("Unterminated", resourceCulture);

        public static string UpdatingExternalModules => ResourceManager.GetString("UpdatingExternalModules", resourceCulture);

        public static string UtcTime => ResourceManager.GetString("UtcTime", resourceCulture);

        public static string VboxNotOptimisedForMovingBase => ResourceManager.GetString("VboxNotOptimisedForMovingBase", resourceCulture);

        public static string Vci1BaudRate => ResourceManager.GetString("Vci1BaudRate", resourceCulture);

        public static string VciBaudRate => ResourceManager.GetString("VciBaudRate", resourceCulture);

        public static string VciChannelsUnavailable => ResourceManager.GetString("VciChannelsUnavailable", resourceCulture);

        public static string VciWarning => ResourceManager.GetString("VciWarning", resourceCulture);

        public static string VehicleSeparationSpeedUnits_KilometresPerHour => ResourceManager.GetString("VehicleSeparationSpeedUnits_KilometresPerHour", resourceCulture);

        public static string VehicleSeparationSpeedUnits_MilesPerHour => ResourceManager.GetString("VehicleSeparationSpeedUnits_MilesPerHour", resourceCulture);

        public static string VehicleSurveyWarning => ResourceManager.GetString("VehicleSurveyWarning", resourceCulture);

        public static string Velocity => ResourceManager.GetString("Velocity", resourceCulture);

        public static string VerticalVelocity => ResourceManager.GetString("VerticalVelocity", resourceCulture);

        public static string VipsExternalImu => ResourceManager.GetString("VipsExternalImu", resourceCulture);

        public static string VoltageRange => ResourceManager.GetString("VoltageRange", resourceCulture);

        public static string Warning => ResourceManager.GetString("Warning", resourceCulture);

        public static string WriteToUnitToolTip => ResourceManager.GetString("WriteToUnitToolTip", resourceCulture);

        public static string Yesterday => ResourceManager.GetString("Yesterday", resourceCulture);

    }
}
