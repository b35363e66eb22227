namespace Melmevo.SetupUI.VBOX3i.Properties
{
    /// <summary>
    /// The VBOX3i setup UI's strings, read from Resources.resx in the current UI culture.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.SetupUI.VBOX3i.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string AdasModules => ResourceManager.GetString("AdasModules", resourceCulture);

        public static string CanInput => ResourceManager.GetString("CanInput", resourceCulture);

        public static string CanVci => ResourceManager.GetString("CanVci", resourceCulture);

        public static string DgpMovingBaseRoversHint => ResourceManager.GetString("DgpMovingBaseRoversHint", resourceCulture);

        public static string DgpsCmrHint => ResourceManager.GetString("DgpsCmrHint", resourceCulture);

        public static string DgpsMovingBaseBaseHint => ResourceManager.GetString("DgpsMovingBaseBaseHint", resourceCulture);

        public static string DgpsNoneHint => ResourceManager.GetString("DgpsNoneHint", resourceCulture);

        public static string DgpsNtripHint => ResourceManager.GetString("DgpsNtripHint", resourceCulture);

        public static string DgpsRtcmHint => ResourceManager.GetString("DgpsRtcmHint", resourceCulture);

        public static string DgpsRtcmV3Hint => ResourceManager.GetString("DgpsRtcmV3Hint", resourceCulture);

        public static string DgpsSbasHint => ResourceManager.GetString("DgpsSbasHint", resourceCulture);

        public static string DualAntenna_Disabled => ResourceManager.GetString("DualAntenna_Disabled", resourceCulture);

        public static string DualAntenna_Enabled => ResourceManager.GetString("DualAntenna_Enabled", resourceCulture);

        public static string FirmwareVersion => ResourceManager.GetString("FirmwareVersion", resourceCulture);

        public static string ImuModules => ResourceManager.GetString("ImuModules", resourceCulture);

        public static string Internal => ResourceManager.GetString("Internal", resourceCulture);

        public static string InternalAD => ResourceManager.GetString("InternalAD", resourceCulture);

        public static string InternalADConverter => ResourceManager.GetString("InternalADConverter", resourceCulture);

        public static string KiloBitsPerSecondAbrv => ResourceManager.GetString("KiloBitsPerSecondAbrv", resourceCulture);

        public static string LoggingCanPassThroughToolTipItem => ResourceManager.GetString("LoggingCanPassThroughToolTipItem", resourceCulture);

        public static string LoggingLogConditionToolTipItem => ResourceManager.GetString("LoggingLogConditionToolTipItem", resourceCulture);

        public static string LoggingSentOverSerialToolTipItem => ResourceManager.GetString("LoggingSentOverSerialToolTipItem", resourceCulture);

        public static string LoggingToolTipFormatOneItem => ResourceManager.GetString("LoggingToolTipFormatOneItem", resourceCulture);

        public static string LoggingToolTipFormatThreeItems => ResourceManager.GetString("LoggingToolTipFormatThreeItems", resourceCulture);

        public static string LoggingToolTipFormatTwoItems => ResourceManager.GetString("LoggingToolTipFormatTwoItems", resourceCulture);

        public static string Mode => ResourceManager.GetString("Mode", resourceCulture);

        public static string NotSet => ResourceManager.GetString("NotSet", resourceCulture);

        public static string PassByNoiseModules => ResourceManager.GetString("PassByNoiseModules", resourceCulture);

        public static string Separation => ResourceManager.GetString("Separation", resourceCulture);

        public static string Serial => ResourceManager.GetString("Serial", resourceCulture);

        public static string SerialNumber => ResourceManager.GetString("SerialNumber", resourceCulture);

        public static string SlipDualAntennaModule => ResourceManager.GetString("SlipDualAntennaModule", resourceCulture);

        public static string Standard => ResourceManager.GetString("Standard", resourceCulture);

        public static string StandardChannels => ResourceManager.GetString("StandardChannels", resourceCulture);

        public static string VehicleBaudRate => ResourceManager.GetString("VehicleBaudRate", resourceCulture);
    }
}
