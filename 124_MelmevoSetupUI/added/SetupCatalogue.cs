namespace Melmevo.SetupUI
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The catalogue the set-up program composes from: the program's assemblies (ModuleSetup,
    /// the device modules and the setup UIs) in the folders given, the program's own folder and
    /// its plug-in folder.
    /// </summary>
    public static class SetupCatalogue
    {
        /// <summary>The assemblies that are searched for exports.</summary>
        public const string AssemblyPattern = "Melmevo.*.dll";

        /// <summary>
        /// A catalogue of the assemblies in each folder that exists; a null or missing folder
        /// (<c>GetPluginFolder</c> gives null when there is none) adds nothing.
        /// </summary>
        public static AggregateCatalog Create(params string[] folders)
        {
            var catalogue = new AggregateCatalog();
            foreach (string folder in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                                             .Select(f => Path.GetFullPath(f).TrimEnd(Path.DirectorySeparatorChar))
                                             .Distinct(StringComparer.OrdinalIgnoreCase))
            {
                catalogue.Catalogs.Add(new DirectoryCatalog(folder, AssemblyPattern));
            }

            return catalogue;
        }
    }
}
