using System.Globalization;
using System.Resources;

namespace Melmevo.VBoxFileProcessor.Persistence.MultiVboExport.Properties
{
    /// <summary>
    /// Strings of the export (its file type description), read from Properties/MultiVboExportResources.resx in
    /// the current UI culture.
    /// </summary>
    internal class MultiVboExportResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Melmevo.VBoxFileProcessor.Persistence.MultiVboExport.Properties.MultiVboExportResources", typeof(MultiVboExportResources).Assembly));

        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string Description => ResourceManager.GetString("Description", resourceCulture);
    }
}
