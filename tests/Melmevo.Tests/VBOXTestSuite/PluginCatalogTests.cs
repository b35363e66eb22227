using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using Xunit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// The program's (015) composition of its plug-ins: one catalogue per assembly of its Plugins
    /// folder, so that an assembly that fails to load leaves the others found. The test plug-ins
    /// and the plug-in base hold WPF types, whose parts Mono can't read (it throws
    /// ReflectionTypeLoadException for PresentationFramework), so under Mono they stand for the
    /// assemblies that fail; the composition of their parts is not reached here. The session records
    /// distributor takes the plug-ins as a List of PluginViewModelBase, a type Mono can't load, so it
    /// has no test.
    /// </summary>
    public class PluginCatalogTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PluginCatalogTests_" + Guid.NewGuid().ToString("N"));

        public PluginCatalogTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static string Built(string fileName) => Path.Combine(Path.GetDirectoryName(typeof(PluginCatalogTests).Assembly.Location), fileName);

        private static string Name(ComposablePartCatalog catalog) => ((AssemblyCatalog)catalog).Assembly.GetName().Name;

        [Fact]
        public void TakesEachAssemblyOfTheFolderBesideThoseThatFailToLoad()
        {
            File.Copy(Built("xunit.assert.dll"), Path.Combine(this.folder, "xunit.assert.dll"));
            File.Copy(Built("Melmevo.VBOXTestSuite.PluginBase.dll"), Path.Combine(this.folder, "Melmevo.VBOXTestSuite.PluginBase.dll"));
            File.WriteAllText(Path.Combine(this.folder, "Broken.dll"), "not an assembly");
            File.WriteAllText(Path.Combine(this.folder, "Notes.txt"), "not searched");

            using (var catalog = global::VBOXTestSuite.PluginCatalog.Create(this.folder))
            {
                Assert.Contains(catalog.Catalogs, c => Name(c) == "xunit.assert");
                Assert.DoesNotContain(catalog.Catalogs, c => Name(c) == "Broken");
            }
        }

        [Fact]
        public void AMissingPluginsFolderGivesAnEmptyCatalog()
        {
            using (var catalog = global::VBOXTestSuite.PluginCatalog.Create(Path.Combine(this.folder, "Plugins")))
            {
                Assert.Empty(catalog.Catalogs);
            }
        }
    }
}
