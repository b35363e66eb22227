namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    /// <summary>
    /// The assembly's strings (Resources.resx), with the names that the files use.
    /// </summary>
    public partial class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.PluginBase.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Accuracy => ResourceManager.GetString("Accuracy", Culture);

        public static string AddRegion => ResourceManager.GetString("AddRegion", Culture);

        public static string Advanced => ResourceManager.GetString("Advanced", Culture);

        public static string AggregateColumnName => ResourceManager.GetString("AggregateColumnName", Culture);

        public static string AmbientTemperature => ResourceManager.GetString("AmbientTemperature", Culture);

        public static string AreaMandatoryMessage => ResourceManager.GetString("AreaMandatoryMessage", Culture);

        public static string Audio => ResourceManager.GetString("Audio", Culture);

        public static string AudioFileDoesntExists => ResourceManager.GetString("AudioFileDoesntExists", Culture);

        public static string AutoScaleChartCommandCaption => ResourceManager.GetString("AutoScaleChartCommandCaption", Culture);

        public static string AverageAcceleration => ResourceManager.GetString("AverageAcceleration", Culture);

        public static string AverageDeceleration => ResourceManager.GetString("AverageDeceleration", Culture);

        public static string Avg => ResourceManager.GetString("Avg", Culture);

        public static string Axle => ResourceManager.GetString("Axle", Culture);

        public static string Between => ResourceManager.GetString("Between", Culture);

        public static string BetweenLineDescription => ResourceManager.GetString("BetweenLineDescription", Culture);

        public static string CalibrationDialogAutoCloseMessage => ResourceManager.GetString("CalibrationDialogAutoCloseMessage", Culture);

        public static string CalibrationHelpText_CalibrationWindSpeedWithDirection_Part1 => ResourceManager.GetString("CalibrationHelpText_CalibrationWindSpeedWithDirection_Part1", Culture);

        public static string CalibrationHelpText_CalibrationWindSpeedWithDirection_Part2 => ResourceManager.GetString("CalibrationHelpText_CalibrationWindSpeedWithDirection_Part2", Culture);

        public static string CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithOutTrigger => ResourceManager.GetString("CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithOutTrigger", Culture);

        public static string CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger => ResourceManager.GetString("CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger", Culture);

        public static string CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger_Part1 => ResourceManager.GetString("CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger_Part1", Culture);

        public static string CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger_Part2 => ResourceManager.GetString("CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger_Part2", Culture);

        public static string CalibrationPartText => ResourceManager.GetString("CalibrationPartText", Culture);

        public static string CentreLineDeviation_ColumnCaption => ResourceManager.GetString("CentreLineDeviation_ColumnCaption", Culture);

        public static string ChangeColour => ResourceManager.GetString("ChangeColour", Culture);

        public static string Channels => ResourceManager.GetString("Channels", Culture);

        public static string Clear_Sample => ResourceManager.GetString("Clear_Sample", Culture);

        public static string Close => ResourceManager.GetString("Close", Culture);

        public static string Coefficients => ResourceManager.GetString("Coefficients", Culture);

        public static string ColumnMode_Average => ResourceManager.GetString("ColumnMode_Average", Culture);

        public static string ColumnMode_EndValue => ResourceManager.GetString("ColumnMode_EndValue", Culture);

        public static string ColumnMode_Maximum => ResourceManager.GetString("ColumnMode_Maximum", Culture);

        public static string ColumnMode_Minimum => ResourceManager.GetString("ColumnMode_Minimum", Culture);

        public static string ColumnMode_StandardDeviation => ResourceManager.GetString("ColumnMode_StandardDeviation", Culture);

        public static string ColumnMode_StartValue => ResourceManager.GetString("ColumnMode_StartValue", Culture);

        public static string Columns => ResourceManager.GetString("Columns", Culture);

        public static string Comments => ResourceManager.GetString("Comments", Culture);

        public static string Conditions => ResourceManager.GetString("Conditions", Culture);

        public static string CountAtDistanceIntervalDesc => ResourceManager.GetString("CountAtDistanceIntervalDesc", Culture);

        public static string CountAtTimeIntervalDesc => ResourceManager.GetString("CountAtTimeIntervalDesc", Culture);

        public static string CountOfSamplesDesc => ResourceManager.GetString("CountOfSamplesDesc", Culture);

        public static string CrossWindSpeed => ResourceManager.GetString("CrossWindSpeed", Culture);

        public static string Cut => ResourceManager.GetString("Cut", Culture);

        public static string CutWarning => ResourceManager.GetString("CutWarning", Culture);

        public static string DashBoard => ResourceManager.GetString("DashBoard", Culture);

        public static string DashboardPanel_Position => ResourceManager.GetString("DashboardPanel_Position", Culture);

        public static string DashboardResetConfirmation => ResourceManager.GetString("DashboardResetConfirmation", Culture);

        public static string Dashed => ResourceManager.GetString("Dashed", Culture);

        public static string Data => ResourceManager.GetString("Data", Culture);

        public static string DataDownSampledMessage => ResourceManager.GetString("DataDownSampledMessage", Culture);

        public static string Date => ResourceManager.GetString("Date", Culture);

        public static string DefaultNewLaneName => ResourceManager.GetString("DefaultNewLaneName", Culture);

        public static string DelelteAllAreaConfirmation => ResourceManager.GetString("DelelteAllAreaConfirmation", Culture);

        public static string DelelteAreaConfirmation => ResourceManager.GetString("DelelteAreaConfirmation", Culture);

        public static string Delete => ResourceManager.GetString("Delete", Culture);

        public static string Delta => ResourceManager.GetString("Delta", Culture);

        public static string Difference => ResourceManager.GetString("Difference", Culture);

        public static string Distance => ResourceManager.GetString("Distance", Culture);

        public static string Dotted => ResourceManager.GetString("Dotted", Culture);

        public static string DriverName => ResourceManager.GetString("DriverName", Culture);

        public static string EffectiveWeight => ResourceManager.GetString("EffectiveWeight", Culture);

        public static string EndTemperature => ResourceManager.GetString("EndTemperature", Culture);

        public static string EndTime => ResourceManager.GetString("EndTime", Culture);

        public static string EqualTo => ResourceManager.GetString("EqualTo", Culture);

        public static string ExportFail => ResourceManager.GetString("ExportFail", Culture);

        public static string ExportGatesCaption => ResourceManager.GetString("ExportGatesCaption", Culture);

        public static string ExportSuccess => ResourceManager.GetString("ExportSuccess", Culture);

        public static string Facility => ResourceManager.GetString("Facility", Culture);

        public static string FileAcessUnauthorised => ResourceManager.GetString("FileAcessUnauthorised", Culture);

        public static string FileNotCalibrated => ResourceManager.GetString("FileNotCalibrated", Culture);

        public static string FilterByNumericCellMenuCaption => ResourceManager.GetString("FilterByNumericCellMenuCaption", Culture);

        public static string FilterByText_Contains => ResourceManager.GetString("FilterByText_Contains", Culture);

        public static string FilterHeader => ResourceManager.GetString("FilterHeader", Culture);

        public static string Force => ResourceManager.GetString("Force", Culture);

        public static string Front => ResourceManager.GetString("Front", Culture);

        public static string GateAlreadyExist => ResourceManager.GetString("GateAlreadyExist", Culture);

        public static string GateCaption => ResourceManager.GetString("GateCaption", Culture);

        public static string GateWarning1OnlineMode => ResourceManager.GetString("GateWarning1OnlineMode", Culture);

        public static string GateWarning2OnlineMode => ResourceManager.GetString("GateWarning2OnlineMode", Culture);

        public static string GreaterThan => ResourceManager.GetString("GreaterThan", Culture);

        public static string GreaterThanOrEqualTo => ResourceManager.GetString("GreaterThanOrEqualTo", Culture);

        public static string HeadWindSpeed => ResourceManager.GetString("HeadWindSpeed", Culture);

        public static string Humidity => ResourceManager.GetString("Humidity", Culture);

        public static string IDNo => ResourceManager.GetString("IDNo", Culture);

        public static string ImportAreasCaption => ResourceManager.GetString("ImportAreasCaption", Culture);

        public static string ImportAreasMessage => ResourceManager.GetString("ImportAreasMessage", Culture);

        public static string ImportFailMessageMany => ResourceManager.GetString("ImportFailMessageMany", Culture);

        public static string ImportFailMessageOne => ResourceManager.GetString("ImportFailMessageOne", Culture);

        public static string ImportNoSplitsFound => ResourceManager.GetString("ImportNoSplitsFound", Culture);

        public static string ImportSplitsCaption => ResourceManager.GetString("ImportSplitsCaption", Culture);

        public static string ImportSuccessMessageMany => ResourceManager.GetString("ImportSuccessMessageMany", Culture);

        public static string ImportSuccessMessageOne => ResourceManager.GetString("ImportSuccessMessageOne", Culture);

        public static string InvalidVbcFileWarning => ResourceManager.GetString("InvalidVbcFileWarning", Culture);

        public static string IsoMmeExport_DialogTitle => ResourceManager.GetString("IsoMmeExport_DialogTitle", Culture);

        public static string IsoMmeExport_ExportComplete => ResourceManager.GetString("IsoMmeExport_ExportComplete", Culture);

        public static string IsoMmeExport_ExportFailed => ResourceManager.GetString("IsoMmeExport_ExportFailed", Culture);

        public static string IsoMmeExport_NoRunsToExport => ResourceManager.GetString("IsoMmeExport_NoRunsToExport", Culture);

        public static string IsoMmeExport_NoServiceAvailable => ResourceManager.GetString("IsoMmeExport_NoServiceAvailable", Culture);

        public static string IsoMmeExport_OverwritePrompt => ResourceManager.GetString("IsoMmeExport_OverwritePrompt", Culture);

        public static string KmlExportBrakeTrigger => ResourceManager.GetString("KmlExportBrakeTrigger", Culture);

        public static string Laden => ResourceManager.GetString("Laden", Culture);

        public static string Lane => ResourceManager.GetString("Lane", Culture);

        public static string LaneSavedMessage => ResourceManager.GetString("LaneSavedMessage", Culture);

        public static string LaneSavedTitle => ResourceManager.GetString("LaneSavedTitle", Culture);

        public static string LaneSelection => ResourceManager.GetString("LaneSelection", Culture);

        public static string LateralAccelerationShortName => ResourceManager.GetString("LateralAccelerationShortName", Culture);

        public static string LayOutContext_TestResult => ResourceManager.GetString("LayOutContext_TestResult", Culture);

        public static string LesserThan => ResourceManager.GetString("LesserThan", Culture);

        public static string LesserThanOrEqualTo => ResourceManager.GetString("LesserThanOrEqualTo", Culture);

        public static string LoadFromVBoFile => ResourceManager.GetString("LoadFromVBoFile", Culture);

        public static string LogRateDataValidationOffline => ResourceManager.GetString("LogRateDataValidationOffline", Culture);

        public static string LogRateDataValidationOfflineFromPersistanceMultipleFiles => ResourceManager.GetString("LogRateDataValidationOfflineFromPersistanceMultipleFiles", Culture);

        public static string LogRateDataValidationOfflineFromPersistanceSingleFile => ResourceManager.GetString("LogRateDataValidationOfflineFromPersistanceSingleFile", Culture);

        public static string LogRateDataValidationOnline => ResourceManager.GetString("LogRateDataValidationOnline", Culture);

        public static string Main => ResourceManager.GetString("Main", Culture);

        public static string Make => ResourceManager.GetString("Make", Culture);

        public static string Manufacturer => ResourceManager.GetString("Manufacturer", Culture);

        public static string Material => ResourceManager.GetString("Material", Culture);

        public static string MathsChannelDuplicateValidation => ResourceManager.GetString("MathsChannelDuplicateValidation", Culture);

        public static string MathsChannelExprValidation => ResourceManager.GetString("MathsChannelExprValidation", Culture);

        public static string MathsChannelNameValidation => ResourceManager.GetString("MathsChannelNameValidation", Culture);

        public static string MathsChannelRibbonCaption => ResourceManager.GetString("MathsChannelRibbonCaption", Culture);

        public static string MathsColumn => ResourceManager.GetString("MathsColumn", Culture);

        public static string MathsColumnNameValidation => ResourceManager.GetString("MathsColumnNameValidation", Culture);

        public static string Max => ResourceManager.GetString("Max", Culture);

        public static string Maximize => ResourceManager.GetString("Maximize", Culture);

        public static string Measure => ResourceManager.GetString("Measure", Culture);

        public static string MeasurementTitle_Runs => ResourceManager.GetString("MeasurementTitle_Runs", Culture);

        public static string MeasurementTitle_Sessions => ResourceManager.GetString("MeasurementTitle_Sessions", Culture);

        public static string Min => ResourceManager.GetString("Min", Culture);

        public static string Minimize => ResourceManager.GetString("Minimize", Culture);

        public static string Model => ResourceManager.GetString("Model", Culture);

        public static string Name => ResourceManager.GetString("Name", Culture);

        public static string NotDefined => ResourceManager.GetString("NotDefined", Culture);

        public static string NotEqualTo => ResourceManager.GetString("NotEqualTo", Culture);

        public static string Number => ResourceManager.GetString("Number", Culture);

        public static string Off => ResourceManager.GetString("Off", Culture);

        public static string On => ResourceManager.GetString("On", Culture);

        public static string OnlineOnly => ResourceManager.GetString("OnlineOnly", Culture);

        public static string OutLineAlreadyExists => ResourceManager.GetString("OutLineAlreadyExists", Culture);

        public static string OutLines => ResourceManager.GetString("OutLines", Culture);

        public static string PathOutLine => ResourceManager.GetString("PathOutLine", Culture);

        public static string Playback_DialogTitle => ResourceManager.GetString("Playback_DialogTitle", Culture);

        public static string Playback_NoDataToPlay => ResourceManager.GetString("Playback_NoDataToPlay", Culture);

        public static string Playback_NoLogRate => ResourceManager.GetString("Playback_NoLogRate", Culture);

        public static string Playback_NoRecordingSelected => ResourceManager.GetString("Playback_NoRecordingSelected", Culture);

        public static string Playback_RecordingNoLongerLoaded => ResourceManager.GetString("Playback_RecordingNoLongerLoaded", Culture);

        public static string Predefined => ResourceManager.GetString("Predefined", Culture);

        public static string PredefinedOutlineMessage => ResourceManager.GetString("PredefinedOutlineMessage", Culture);

        public static string Pressure => ResourceManager.GetString("Pressure", Culture);

        public static string Rear => ResourceManager.GetString("Rear", Culture);

        public static string Remove => ResourceManager.GetString("Remove", Culture);

        public static string Rename => ResourceManager.GetString("Rename", Culture);

        public static string ReportExportFileName => ResourceManager.GetString("ReportExportFileName", Culture);

        public static string RescanningForMathsChannelMessage => ResourceManager.GetString("RescanningForMathsChannelMessage", Culture);

        public static string Reset => ResourceManager.GetString("Reset", Culture);

        public static string ResetLineCaptionInChart => ResourceManager.GetString("ResetLineCaptionInChart", Culture);

        public static string Restore => ResourceManager.GetString("Restore", Culture);

        public static string ResultBasedGaugeGroupHeader => ResourceManager.GetString("ResultBasedGaugeGroupHeader", Culture);

        public static string RtkStatusFixed => ResourceManager.GetString("RtkStatusFixed", Culture);

        public static string RtkStatusFloat => ResourceManager.GetString("RtkStatusFloat", Culture);

        public static string RtkStatusNoSolution => ResourceManager.GetString("RtkStatusNoSolution", Culture);

        public static string RtkStatusNotFixed => ResourceManager.GetString("RtkStatusNotFixed", Culture);

        public static string RtkStatusUnknown => ResourceManager.GetString("RtkStatusUnknown", Culture);

        public static string Run => ResourceManager.GetString("Run", Culture);

        public static string SessionDataInvalidMessage => ResourceManager.GetString("SessionDataInvalidMessage", Culture);

        public static string SessionDataValidation => ResourceManager.GetString("SessionDataValidation", Culture);

        public static string SessionDetails_Report => ResourceManager.GetString("SessionDetails_Report", Culture);

        public static string SessionRibbonGroup_Caption => ResourceManager.GetString("SessionRibbonGroup_Caption", Culture);

        public static string ShowAerialImage => ResourceManager.GetString("ShowAerialImage", Culture);

        public static string ShowLabels => ResourceManager.GetString("ShowLabels", Culture);

        public static string ShowRoadMap => ResourceManager.GetString("ShowRoadMap", Culture);

        public static string Size => ResourceManager.GetString("Size", Culture);

        public static string Smoothed => ResourceManager.GetString("Smoothed", Culture);

        public static string SmoothedLatAccChannelName => ResourceManager.GetString("SmoothedLatAccChannelName", Culture);

        public static string SmoothedLongAccChannelName => ResourceManager.GetString("SmoothedLongAccChannelName", Culture);

        public static string Solid => ResourceManager.GetString("Solid", Culture);

        public static string Speed => ResourceManager.GetString("Speed", Culture);

        public static string Start => ResourceManager.GetString("Start", Culture);

        public static string StartSurvey => ResourceManager.GetString("StartSurvey", Culture);

        public static string StartTemperature => ResourceManager.GetString("StartTemperature", Culture);

        public static string StartTime => ResourceManager.GetString("StartTime", Culture);

        public static string StdDev => ResourceManager.GetString("StdDev", Culture);

        public static string StopSurvey => ResourceManager.GetString("StopSurvey", Culture);

        public static string Subject => ResourceManager.GetString("Subject", Culture);

        public static string Surface => ResourceManager.GetString("Surface", Culture);

        public static string SurveyInstructions_1 => ResourceManager.GetString("SurveyInstructions_1", Culture);

        public static string SurveyInstructions_2 => ResourceManager.GetString("SurveyInstructions_2", Culture);

        public static string SurveyInstructions_3 => ResourceManager.GetString("SurveyInstructions_3", Culture);

        public static string SurveyInstructions_4 => ResourceManager.GetString("SurveyInstructions_4", Culture);

        public static string SurveyLane => ResourceManager.GetString("SurveyLane", Culture);

        public static string Target => ResourceManager.GetString("Target", Culture);

        public static string Temperature => ResourceManager.GetString("Temperature", Culture);

        public static string Test => ResourceManager.GetString("Test", Culture);

        public static string Time => ResourceManager.GetString("Time", Culture);

        public static string TimeEventRefreshMessage => ResourceManager.GetString("TimeEventRefreshMessage", Culture);

        public static string TimeZone => ResourceManager.GetString("TimeZone", Culture);

        public static string TotalDistanceTravelledDesc => ResourceManager.GetString("TotalDistanceTravelledDesc", Culture);

        public static string TotalTimeSpentDesc => ResourceManager.GetString("TotalTimeSpentDesc", Culture);

        public static string Track => ResourceManager.GetString("Track", Culture);

        public static string TrackTemperature => ResourceManager.GetString("TrackTemperature", Culture);

        public static string Trigger => ResourceManager.GetString("Trigger", Culture);

        public static string Tyres => ResourceManager.GetString("Tyres", Culture);

        public static string UnLaden => ResourceManager.GetString("UnLaden", Culture);

        public static string Validation => ResourceManager.GetString("Validation", Culture);

        public static string VbbFileUtcTimeJumpErrorMessage => ResourceManager.GetString("VbbFileUtcTimeJumpErrorMessage", Culture);

        public static string VbbFileUtcTimeJumpErrorMessage2 => ResourceManager.GetString("VbbFileUtcTimeJumpErrorMessage2", Culture);

        public static string Vehicle => ResourceManager.GetString("Vehicle", Culture);

        public static string VelocityQualityChannelTitle => ResourceManager.GetString("VelocityQualityChannelTitle", Culture);

        public static string Warning => ResourceManager.GetString("Warning", Culture);

        public static string Weather => ResourceManager.GetString("Weather", Culture);

        public static string Weight => ResourceManager.GetString("Weight", Culture);

        public static string Wheels => ResourceManager.GetString("Wheels", Culture);

        public static string WindSpeed => ResourceManager.GetString("WindSpeed", Culture);
    }
}
