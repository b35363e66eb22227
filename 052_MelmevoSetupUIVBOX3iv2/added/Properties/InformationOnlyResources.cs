namespace Melmevo.SetupUI.VBOX3iv2.Properties
{
    /// <summary>
    /// The setup UI's strings (InformationOnlyResources.resx), read in the current UI culture: the names its files use.
    /// </summary>
    internal class InformationOnlyResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Melmevo.SetupUI.VBOX3iv2.Properties.InformationOnlyResources", typeof(InformationOnlyResources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

    }
}
