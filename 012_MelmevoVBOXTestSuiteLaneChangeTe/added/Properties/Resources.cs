namespace Melmevo.VBOXTestSuite.LaneChangeTest.Properties
{
    /// <summary>
    /// The plug-in's strings (Resources.resx), with the names that the files use.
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
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.LaneChangeTest.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Title => ResourceManager.GetString("Title", Culture);

        public static string Description => ResourceManager.GetString("Description", Culture);

        public static string Header => ResourceManager.GetString("Header", Culture);

        public static string Gate => ResourceManager.GetString("Gate", Culture);

        public static string SettingsValidationBothGatesRequired => ResourceManager.GetString("SettingsValidationBothGatesRequired", Culture);

        public static string SettingsValidationBothGatesCantBeSame => ResourceManager.GetString("SettingsValidationBothGatesCantBeSame", Culture);
    }
}
