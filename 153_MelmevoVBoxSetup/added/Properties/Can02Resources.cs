namespace Melmevo.VBox.Setup.Properties
{
    /// <summary>
    /// The CAN02 module's strings, read from Can02Resources.resx in the current UI culture.
    /// </summary>
    public class Can02Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Can02Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBox.Setup.Properties.Can02Resources", typeof(Can02Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string DuplicatedIdOnOutgoingCanError => ResourceManager.GetString("DuplicatedIdOnOutgoingCanError", resourceCulture);

        public static string NewChannel => ResourceManager.GetString("NewChannel", resourceCulture);

        public static string SelectPackOption => ResourceManager.GetString("SelectPackOption", resourceCulture);
    }
}
