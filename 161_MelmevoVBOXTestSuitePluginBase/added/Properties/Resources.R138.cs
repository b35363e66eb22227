namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The report captions of the vehicle that the R138 plug-in's report takes from the base.
    public partial class Resources
    {
        public static string BackgroundNoise => ResourceManager.GetString("BackgroundNoise", Culture);

        public static string Dimensions => ResourceManager.GetString("Dimensions", Culture);

        public static string KerbMass => ResourceManager.GetString("KerbMass", Culture);

        public static string Length => ResourceManager.GetString("Length", Culture);
    }
}
