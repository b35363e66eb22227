namespace Melmevo.SetupUI.VBoxII_SXSL.Properties
{
    /// <summary>
    /// The UI's strings (tab titles and headers of the modules control), read from Resources.resx in the current UI culture.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.SetupUI.VBoxII_SXSL.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string CanVci => ResourceManager.GetString("CanVci", resourceCulture);

        public static string Internal => ResourceManager.GetString("Internal", resourceCulture);

        public static string InternalAD => ResourceManager.GetString("InternalAD", resourceCulture);

        public static string InternalADConverter => ResourceManager.GetString("InternalADConverter", resourceCulture);

        public static string Standard => ResourceManager.GetString("Standard", resourceCulture);

        public static string StandardChannels => ResourceManager.GetString("StandardChannels", resourceCulture);

        public static string VBOX => ResourceManager.GetString("VBOX", resourceCulture);
    }
}
