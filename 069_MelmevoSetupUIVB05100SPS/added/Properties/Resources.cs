namespace Melmevo.SetupUI.VB05_100SPS.Properties
{
    /// <summary>
    /// The speed sensor setup UI's strings, read from Resources.resx in the current UI culture.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.SetupUI.VB05_100SPS.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string EnteredGpsRegrogrammingMode => ResourceManager.GetString("EnteredGpsRegrogrammingMode", resourceCulture);

        public static string ErrorOccuredPleaseTryAgain => ResourceManager.GetString("ErrorOccuredPleaseTryAgain", resourceCulture);
    }
}
