namespace Melmevo.VBOXTestSuite.BrakeTest.Properties
{
    // The captions of the J2909 test's session data view.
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
    }
}
