namespace VBOXTestSuite
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// The catalogue that the host composes its imports from (the test plug-ins' view models and
    /// views, the screen capture provider): the assemblies of the Plugins folder beside the program.
    /// </summary>
    public static class PluginCatalog
    {
        /// <summary>
        /// One catalogue per assembly of the folder, so that an assembly that fails to load leaves
        /// the others found.
        /// </summary>
        public static AggregateCatalog Create(string folder)
        {
            var catalog = new AggregateCatalog();
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.dll"))
                {
                    try
                    {
                        var assemblyCatalog = new AssemblyCatalog(Assembly.LoadFrom(file));
                        // The parts are read here, so that a type that fails to load shows now.
                        assemblyCatalog.Parts.GetEnumerator().MoveNext();
                        catalog.Catalogs.Add(assemblyCatalog);
                    }
                    catch (Exception ex) when (ex is ReflectionTypeLoadException || ex is TypeLoadException || ex is BadImageFormatException || ex is FileLoadException)
                    {
                        System.Diagnostics.Debug.WriteLine("Plug-in assembly not loaded: " + file + ": " + ex.Message);
                    }
                }
            }

            return catalog;
        }
    }
}
