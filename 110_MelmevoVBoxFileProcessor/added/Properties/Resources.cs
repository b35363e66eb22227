using System.Globalization;
using System.Resources;

namespace Melmevo.VBoxFileProcessor.Persistence.KMLExport.Properties
{
    /// <summary>
    /// Strings of the export (its file type description), read from Properties/Resources.resx in
    /// the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Melmevo.VBoxFileProcessor.Persistence.KMLExport.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string Description => ResourceManager.GetString("Description", resourceCulture);
        internal static string PathTitle => ResourceManager.GetString("PathTitle", resourceCulture);
        internal static string PathDescription => ResourceManager.GetString("PathDescription", resourceCulture);
    }
}
