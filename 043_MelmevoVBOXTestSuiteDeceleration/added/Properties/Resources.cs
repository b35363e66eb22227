namespace Melmevo.VBOXTestSuite.DecelerationTest.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.DecelerationTest.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Title => ResourceManager.GetString("Title", Culture);

        public static string Description => ResourceManager.GetString("Description", Culture);

        public static string TestHeading1 => ResourceManager.GetString("TestHeading1", Culture);

        public static string TestHeading2 => ResourceManager.GetString("TestHeading2", Culture);
    }
}
