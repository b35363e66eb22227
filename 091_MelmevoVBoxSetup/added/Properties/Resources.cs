namespace Melmevo.VBox.Setup.Properties
{
    /// <summary>
    /// The module's general strings, read from Resources.resx in the current UI culture (as the
    /// VBOX 3i module's).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBox.Setup.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Information => ResourceManager.GetString("Information", Culture);

        internal static string Error => ResourceManager.GetString("Error", Culture);

        internal static string Dsp03Detected => ResourceManager.GetString("Dsp03Detected", Culture);
    }

    /// <summary>
    /// The strings the module shares with the set-up program's other modules, read from the
    /// module's Resources.resx.
    /// </summary>
    internal static class CommonResources
    {
        internal static string FailedToSendDataToUnit => Resources.ResourceManager.GetString("FailedToSendDataToUnit", Resources.Culture);
    }
}
