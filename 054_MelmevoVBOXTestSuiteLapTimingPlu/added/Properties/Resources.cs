namespace Melmevo.VBOXTestSuite.LapTimingPlugin.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.LapTimingPlugin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string PluginTitle => ResourceManager.GetString("PluginTitle", Culture);

        public static string PluginDescription => ResourceManager.GetString("PluginDescription", Culture);

        public static string Settings_GateStartFinish => ResourceManager.GetString("Settings_GateStartFinish", Culture);

        public static string Settings_GateFinish => ResourceManager.GetString("Settings_GateFinish", Culture);

        public static string Column_Delta => ResourceManager.GetString("Column_Delta", Culture);

        public static string Column_ReferenceLap => ResourceManager.GetString("Column_ReferenceLap", Culture);

        public static string Column_FirstSample => ResourceManager.GetString("Column_FirstSample", Culture);

        public static string Column_LastSample => ResourceManager.GetString("Column_LastSample", Culture);
    }
}
