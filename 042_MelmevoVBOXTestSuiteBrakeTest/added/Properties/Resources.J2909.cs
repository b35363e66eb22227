namespace Melmevo.VBOXTestSuite.BrakeTest.Properties
{
    // The captions of the J2909 test's session data and settings views.
    internal partial class Resources
    {
        internal static string Cal => ResourceManager.GetString("Cal", resourceCulture);

        internal static string FinalSpeed => ResourceManager.GetString("FinalSpeed", resourceCulture);

        internal static string InitialSpeed => ResourceManager.GetString("InitialSpeed", resourceCulture);

        internal static string PFCAct => ResourceManager.GetString("PFCAct", resourceCulture);

        internal static string PFCActCalculated => ResourceManager.GetString("PFCActCalculated", resourceCulture);

        internal static string PFCActGreaterIssue => ResourceManager.GetString("PFCActGreaterIssue", resourceCulture);

        internal static string PFCActLowIssue => ResourceManager.GetString("PFCActLowIssue", resourceCulture);

        internal static string PFCSpec => ResourceManager.GetString("PFCSpec", resourceCulture);

        internal static string SessionDataTitle => ResourceManager.GetString("SessionDataTitle", resourceCulture);

        internal static string Status => ResourceManager.GetString("Status", resourceCulture);
        internal static string IsBrakeTriggerChannel => ResourceManager.GetString("IsBrakeTriggerChannel", resourceCulture);
        internal static string KC_DEV_79 => ResourceManager.GetString("KC_DEV_79", resourceCulture);
        internal static string KC_EFF_RAD => ResourceManager.GetString("KC_EFF_RAD", resourceCulture);
        internal static string K_EFF_RAD_RRHT => ResourceManager.GetString("K_EFF_RAD_RRHT", resourceCulture);
        internal static string LoadSettingsFromA => ResourceManager.GetString("LoadSettingsFromA", resourceCulture);
        internal static string LoadSettingsFromB => ResourceManager.GetString("LoadSettingsFromB", resourceCulture);
        internal static string OptionsTitle => ResourceManager.GetString("OptionsTitle", resourceCulture);
        internal static string P_BRK_INFLTN_CORR => ResourceManager.GetString("P_BRK_INFLTN_CORR", resourceCulture);
        internal static string P_CC_INIT_TEMP => ResourceManager.GetString("P_CC_INIT_TEMP", resourceCulture);
        internal static string P_PAN_SPEC => ResourceManager.GetString("P_PAN_SPEC", resourceCulture);
        internal static string P_PAN_TOLERANCE => ResourceManager.GetString("P_PAN_TOLERANCE", resourceCulture);
        internal static string PFCCalculationTitle => ResourceManager.GetString("PFCCalculationTitle", resourceCulture);
        internal static string SetToDefaultSettings => ResourceManager.GetString("SetToDefaultSettings", resourceCulture);
        internal static string SpecificationTitle => ResourceManager.GetString("SpecificationTitle", resourceCulture);
        internal static string TestMode => ResourceManager.GetString("TestMode", resourceCulture);
    }
}
