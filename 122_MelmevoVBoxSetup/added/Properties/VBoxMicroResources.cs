namespace Melmevo.VBox.Setup.Properties
{
    /// <summary>
    /// The VBOX Micro module's strings, read from VBoxMicroResources.resx in the current UI culture.
    /// </summary>
    public class VBoxMicroResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal VBoxMicroResources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBox.Setup.Properties.VBoxMicroResources", typeof(VBoxMicroResources).Assembly));

        public static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string ProblemOccurredWhilstResettingDistance => ResourceManager.GetString("ProblemOccurredWhilstResettingDistance", resourceCulture);
    }
}
