namespace Melmevo.VBOXTestSuite.R51Test.Properties
{
    /// <summary>
    /// The plug-in's strings (Resources.resx beside this file), looked up by name in the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.R51Test.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string AccelerationColumnCaption => ResourceManager.GetString("AccelerationColumnCaption", Culture);

        internal static string AccelerationPpBbColumnCaption => ResourceManager.GetString("AccelerationPpBbColumnCaption", Culture);

        internal static string ASEPResultCategory => ResourceManager.GetString("ASEPResultCategory", Culture);

        internal static string Caption_Avg => ResourceManager.GetString("Caption_Avg", Culture);

        internal static string Caption_BackgroundNoise => ResourceManager.GetString("Caption_BackgroundNoise", Culture);

        internal static string Caption_CalculatedParameters => ResourceManager.GetString("Caption_CalculatedParameters", Culture);

        internal static string Caption_Capacity => ResourceManager.GetString("Caption_Capacity", Culture);

        internal static string Caption_DetailsOfSession => ResourceManager.GetString("Caption_DetailsOfSession", Culture);

        internal static string Caption_ElectricVehicle => ResourceManager.GetString("Caption_ElectricVehicle", Culture);

        internal static string Caption_Engine => ResourceManager.GetString("Caption_Engine", Culture);

        internal static string Caption_Exhaust => ResourceManager.GetString("Caption_Exhaust", Culture);

        internal static string Caption_FrontOffset => ResourceManager.GetString("Caption_FrontOffset", Culture);

        internal static string Caption_Gear => ResourceManager.GetString("Caption_Gear", Culture);

        internal static string Caption_IdleRpm => ResourceManager.GetString("Caption_IdleRpm", Culture);

        internal static string Caption_KerbMass => ResourceManager.GetString("Caption_KerbMass", Culture);

        internal static string Caption_Length => ResourceManager.GetString("Caption_Length", Culture);

        internal static string Caption_Make => ResourceManager.GetString("Caption_Make", Culture);

        internal static string Caption_MaximalAllowedAwotRef => ResourceManager.GetString("Caption_MaximalAllowedAwotRef", Culture);

        internal static string Caption_MaximumRpmAtEnd => ResourceManager.GetString("Caption_MaximumRpmAtEnd", Culture);

        internal static string Caption_MinimalAllowedAwotRef => ResourceManager.GetString("Caption_MinimalAllowedAwotRef", Culture);

        internal static string Caption_MinimumRpmAtStart => ResourceManager.GetString("Caption_MinimumRpmAtStart", Culture);

        internal static string Caption_ModelNumber => ResourceManager.GetString("Caption_ModelNumber", Culture);

        internal static string Caption_Power => ResourceManager.GetString("Caption_Power", Culture);

        internal static string Caption_PowerToMassRatio => ResourceManager.GetString("Caption_PowerToMassRatio", Culture);

        internal static string Caption_RatedRpm => ResourceManager.GetString("Caption_RatedRpm", Culture);

        internal static string Caption_RearOffset => ResourceManager.GetString("Caption_RearOffset", Culture);

        internal static string Caption_ReferencePoint => ResourceManager.GetString("Caption_ReferencePoint", Culture);

        internal static string Caption_ReferenceWotAcceleration => ResourceManager.GetString("Caption_ReferenceWotAcceleration", Culture);

        internal static string Caption_StartlineOffset => ResourceManager.GetString("Caption_StartlineOffset", Culture);

        internal static string Caption_TargetVehicleSpeed => ResourceManager.GetString("Caption_TargetVehicleSpeed", Culture);

        internal static string Caption_TargetWotAcceleration => ResourceManager.GetString("Caption_TargetWotAcceleration", Culture);

        internal static string Column_MaximumTemperature => ResourceManager.GetString("Column_MaximumTemperature", Culture);

        internal static string Column_MinimumTemperature => ResourceManager.GetString("Column_MinimumTemperature", Culture);

        internal static string Description => ResourceManager.GetString("Description", Culture);

        internal static string FrontAndRearOffsetsMustBeDefined => ResourceManager.GetString("FrontAndRearOffsetsMustBeDefined", Culture);

        internal static string Gear => ResourceManager.GetString("Gear", Culture);

        internal static string HeaderText => ResourceManager.GetString("HeaderText", Culture);

        internal static string HeaderTextWithReferencePoints => ResourceManager.GetString("HeaderTextWithReferencePoints", Culture);

        internal static string Kp => ResourceManager.GetString("Kp", Culture);

        internal static string LASEP => ResourceManager.GetString("LASEP", Culture);

        internal static string LAsepLimit => ResourceManager.GetString("LAsepLimit", Culture);

        internal static string LCRS => ResourceManager.GetString("LCRS", Culture);

        internal static string LUrban => ResourceManager.GetString("LUrban", Culture);

        internal static string LWOT => ResourceManager.GetString("LWOT", Culture);

        internal static string Mic1Max => ResourceManager.GetString("Mic1Max", Culture);

        internal static string Mic2Max => ResourceManager.GetString("Mic2Max", Culture);

        internal static string MicrophoneChannelMandatory => ResourceManager.GetString("MicrophoneChannelMandatory", Culture);

        internal static string Middle => ResourceManager.GetString("Middle", Culture);

        internal static string Noise_Fail => ResourceManager.GetString("Noise_Fail", Culture);

        internal static string Noise_OK => ResourceManager.GetString("Noise_OK", Culture);

        internal static string NoiseColumnCaption => ResourceManager.GetString("NoiseColumnCaption", Culture);

        internal static string ReportTitle => ResourceManager.GetString("ReportTitle", Culture);

        internal static string ReportValidation => ResourceManager.GetString("ReportValidation", Culture);

        internal static string RPMAtEnd => ResourceManager.GetString("RPMAtEnd", Culture);

        internal static string RPMAtMid => ResourceManager.GetString("RPMAtMid", Culture);

        internal static string RPMAtStart => ResourceManager.GetString("RPMAtStart", Culture);

        internal static string StartLine => ResourceManager.GetString("StartLine", Culture);

        internal static string StartOnChannelMandatory => ResourceManager.GetString("StartOnChannelMandatory", Culture);

        internal static string SteadySpeedResultCategory => ResourceManager.GetString("SteadySpeedResultCategory", Culture);

        internal static string Title => ResourceManager.GetString("Title", Culture);

        internal static string VelocityAtEnd => ResourceManager.GetString("VelocityAtEnd", Culture);

        internal static string VelocityAtMid => ResourceManager.GetString("VelocityAtMid", Culture);

        internal static string VelocityAtStart => ResourceManager.GetString("VelocityAtStart", Culture);

        internal static string WOTResultCategory => ResourceManager.GetString("WOTResultCategory", Culture);
    }
}
