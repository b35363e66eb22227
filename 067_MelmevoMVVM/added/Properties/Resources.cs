namespace Melmevo.MVVM.Properties
{
    /// <summary>
    /// Strings of the shared set-up views, read from Resources.resx in the current UI culture.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.MVVM.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string CanSignalPropertiesError => ResourceManager.GetString("CanSignalPropertiesError", resourceCulture);

        public static string ConfigurationHasBeenModifiedChangedProceedAndLoseChanges => ResourceManager.GetString("ConfigurationHasBeenModifiedChangedProceedAndLoseChanges", resourceCulture);

        public static string Information => ResourceManager.GetString("Information", resourceCulture);

        public static string NameCannotBeEmpty => ResourceManager.GetString("NameCannotBeEmpty", resourceCulture);

        public static string Warning => ResourceManager.GetString("Warning", resourceCulture);
    }
}
