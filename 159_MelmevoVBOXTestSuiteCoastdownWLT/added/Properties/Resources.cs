namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest.Properties
{
    /// <summary>The plug-in's texts (added/Properties/Resources.resx).</summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.CoastdownWLTPTest.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string AtmosphericPressure => ResourceManager.GetString("AtmosphericPressure", Culture);

        public static string CalibrationCoefficients => ResourceManager.GetString("CalibrationCoefficients", Culture);

        public static string ConvergeButtonCaption => ResourceManager.GetString("ConvergeButtonCaption", Culture);

        public static string Convergence => ResourceManager.GetString("Convergence", Culture);

        public static string ConvergenceFailed => ResourceManager.GetString("ConvergenceFailed", Culture);

        public static string ConvergenceFailedAtStart => ResourceManager.GetString("ConvergenceFailedAtStart", Culture);

        public static string ConvergencePassed => ResourceManager.GetString("ConvergencePassed", Culture);

        public static string ConvergenceProgressMessage => ResourceManager.GetString("ConvergenceProgressMessage", Culture);

        public static string CrossWindSpeedAvg => ResourceManager.GetString("CrossWindSpeedAvg", Culture);

        public static string CrossWindSpeedMax => ResourceManager.GetString("CrossWindSpeedMax", Culture);

        public static string Description => ResourceManager.GetString("Description", Culture);

        public static string DragCoEfficientMandatoryMessage => ResourceManager.GetString("DragCoEfficientMandatoryMessage", Culture);

        public static string ForceVsSpeed => ResourceManager.GetString("ForceVsSpeed", Culture);

        public static string FrontalArea => ResourceManager.GetString("FrontalArea", Culture);

        public static string HeaderText => ResourceManager.GetString("HeaderText", Culture);

        public static string LicenceNumber => ResourceManager.GetString("LicenceNumber", Culture);

        public static string NorthDirectionGradient => ResourceManager.GetString("NorthDirectionGradient", Culture);

        public static string OverlappingRegionToolTip => ResourceManager.GetString("OverlappingRegionToolTip", Culture);

        public static string PluginToolsRibbonGroupCaption => ResourceManager.GetString("PluginToolsRibbonGroupCaption", Culture);

        public static string RelativeWindSpeedAvg => ResourceManager.GetString("RelativeWindSpeedAvg", Culture);

        public static string RelativeWindSpeedMax => ResourceManager.GetString("RelativeWindSpeedMax", Culture);

        public static string ReportMinimumTestValidation => ResourceManager.GetString("ReportMinimumTestValidation", Culture);

        public static string RollingWeight => ResourceManager.GetString("RollingWeight", Culture);

        public static string SessionInfoRequired => ResourceManager.GetString("SessionInfoRequired", Culture);

        public static string SouthDirectionGradient => ResourceManager.GetString("SouthDirectionGradient", Culture);

        public static string SpeedQualityFail => ResourceManager.GetString("SpeedQualityFail", Culture);

        public static string SpeedQualityPass => ResourceManager.GetString("SpeedQualityPass", Culture);

        public static string TargetLogRateOfflineValidationMessageInPersistence => ResourceManager.GetString("TargetLogRateOfflineValidationMessageInPersistence", Culture);

        public static string TargetLogRateOfflineValidationMessageInPersistenceNonVbo => ResourceManager.GetString("TargetLogRateOfflineValidationMessageInPersistenceNonVbo", Culture);

        public static string TargetLogRateOnlineValidationMessage => ResourceManager.GetString("TargetLogRateOnlineValidationMessage", Culture);

        public static string TestViehicleWeight => ResourceManager.GetString("TestViehicleWeight", Culture);

        public static string Title => ResourceManager.GetString("Title", Culture);

        public static string ValidationMessage_CalibrationSpeedGapInsufficient => ResourceManager.GetString("ValidationMessage_CalibrationSpeedGapInsufficient", Culture);

        public static string ValidationMessage_CalibrationSpeedRequired => ResourceManager.GetString("ValidationMessage_CalibrationSpeedRequired", Culture);

        public static string ValidationMessage_CalibrationSpeedRequiredConstantSpeed => ResourceManager.GetString("ValidationMessage_CalibrationSpeedRequiredConstantSpeed", Culture);

        public static string ValidationMessage_MinimumCalibrationRuns => ResourceManager.GetString("ValidationMessage_MinimumCalibrationRuns", Culture);

        public static string VehicleConfigNumber => ResourceManager.GetString("VehicleConfigNumber", Culture);

        public static string VehicleData => ResourceManager.GetString("VehicleData", Culture);

        public static string WeatherData => ResourceManager.GetString("WeatherData", Culture);

        public static string WindDirectionAndSpeed => ResourceManager.GetString("WindDirectionAndSpeed", Culture);
    }
}
