using System;
using System.IO;
using System.Linq;
using Melmevo.SetupUI;
using Xunit;

namespace Melmevo.Tests.SetupUI
{
    /// <summary>
    /// The set-up program's (124) catalogue: the folders its start composes ModuleSetup, the
    /// modules and the UIs from. Reading the parts themselves needs WPF (ModuleSetup, the module
    /// base and the views hold WPF types; under Mono the catalogue's Parts throws
    /// ReflectionTypeLoadException for PresentationFramework), so the tests stop at the files the
    /// catalogue takes.
    /// </summary>
    public class SetupCatalogueTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SetupCatalogueTests_" + Guid.NewGuid().ToString("N"));

        public SetupCatalogueTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static string Built(string fileName) => Path.Combine(Path.GetDirectoryName(typeof(SetupCatalogueTests).Assembly.Location), fileName);

        [Fact]
        public void TakesTheSetupCoreModulesAndUIsOfEachFolderThatExists()
        {
            File.Copy(Built("Melmevo.VBox.Setup.dll"), Path.Combine(folder, "Melmevo.VBox.Setup.dll"));
            File.Copy(Built("Melmevo.VBox.Setup.ADC03.dll"), Path.Combine(folder, "Melmevo.VBox.Setup.ADC03.dll"));
            File.Copy(Built("Melmevo.SetupUI.ADC03.dll"), Path.Combine(folder, "Melmevo.SetupUI.ADC03.dll"));

            using (var catalogue = SetupCatalogue.Create(folder, null, Path.Combine(folder, "missing")))
            {
                Assert.Single(catalogue.Catalogs);
                var files = catalogue.Catalogs.OfType<System.ComponentModel.Composition.Hosting.DirectoryCatalog>().Single().LoadedFiles;
                Assert.Equal(new[] { "Melmevo.SetupUI.ADC03.dll", "Melmevo.VBox.Setup.ADC03.dll", "Melmevo.VBox.Setup.dll" },
                             files.Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void OnlyTheProgramsAssembliesAreSearched()
        {
            File.Copy(Built("xunit.assert.dll"), Path.Combine(folder, "xunit.assert.dll"));
            File.WriteAllText(Path.Combine(folder, "Melmevo.Notes.txt"), "not an assembly");

            using (var catalogue = SetupCatalogue.Create(folder, folder + Path.DirectorySeparatorChar))
            {
                Assert.Single(catalogue.Catalogs);
                Assert.Empty(catalogue.Parts);
            }
        }
    }
}
