namespace Melmevo.VBOXTestSuite.AccelerationTest.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string AccelerationTest => ResourceManager.GetString("AccelerationTest", Culture);

        public static string AccelTestDesc => ResourceManager.GetString("AccelTestDesc", Culture);

        public static string AccelTestHeading1 => ResourceManager.GetString("AccelTestHeading1", Culture);

        public static string AccelTestHeading2 => ResourceManager.GetString("AccelTestHeading2", Culture);

        public static string AccelTestHeading3 => ResourceManager.GetString("AccelTestHeading3", Culture);

        public static string OneFtrollout => ResourceManager.GetString("OneFtrollout", Culture);
    }
}
