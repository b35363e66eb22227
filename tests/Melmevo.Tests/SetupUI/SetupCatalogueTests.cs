using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.SetupUI;
using Melmevo.VBox.Setup;
using Xunit;

namespace Melmevo.Tests.SetupUI
{
    /// <summary>
    /// The set-up program's (124) catalogue: the folders its start composes ModuleSetup, the
    /// modules and the UIs from, and the exports its container finds there (the test-run WPF
    /// stand-ins let the modules' and UIs' parts be read; no view is made).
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

        /// <summary>The set-up program's own output folder (124's bin, of the tests' configuration and framework).</summary>
        internal static string ProgramFolder()
        {
            var tests = new DirectoryInfo(Path.GetDirectoryName(typeof(SetupCatalogueTests).Assembly.Location));
            return Path.Combine(tests.Parent.Parent.Parent.Parent.Parent.FullName, "124_MelmevoSetupUI", "bin", tests.Parent.Name, tests.Name);
        }

        [Fact]
        public void TheProgramsFolderHoldsEachDeviceModule_AndFindsTheModuleAndTheViewOfAUnitType()
        {
            // the program's catalogue of its own folder takes each device module (the README's
            // VBox Setup rows)
            using (var catalogue = SetupCatalogue.Create(ProgramFolder()))
            {
                var files = catalogue.Catalogs.OfType<DirectoryCatalog>().Single().LoadedFiles.Select(Path.GetFileName);
                Assert.Subset(new HashSet<string>(files), new HashSet<string>(new[]
                {
                    "ADC02_TC8", "ADC03", "CAN02", "Dac02", "Fim", "GalviVan_Japan", "GPS", "Imu", "IMU04", "MIM01", "VB3iSpeedSensor",
                    "VBox05_100HzSpeedSensor", "VBox3", "VBox3i", "VBox3iRobot", "VBox4", "VBoxII", "VBoxII_SX_SL", "VBoxMicro",
                }.Select(module => "Melmevo.VBox.Setup." + module + ".dll")));
            }

            // ModuleSetup's own assembly (Melmevo.VBox.Setup.dll) holds windows, and most modules
            // and views dialogs or converters, which do not load under Mono: ADC03's module and
            // view are read from the program's folder, and the ModuleSetup the module imports is
            // handed to the container as the program's port is
            foreach (string file in new[] { "Melmevo.VBox.Setup.ADC03.dll", "Melmevo.SetupUI.ADC03.dll" })
            {
                File.Copy(Path.Combine(ProgramFolder(), file), Path.Combine(folder, file));
            }

            using (var container = new CompositionContainer(SetupCatalogue.Create(folder, null)))
            {
                container.ComposeExportedValue("ModuleSetup", new ModuleSetup(new ComPort(string.Empty)));

                // ModuleSetup's imports: the modules, and the views exported as WPF Controls
                var module = Assert.Single(container.GetExports<IMelmevoModule, IMelmevoModuleAttribute>());
                Assert.Equal(new short[] { 3888 }, module.Metadata.UnitType);
                Type control = new MelmevoModuleUIAttribute().ContractType;
                var view = Assert.Single(container.GetExports(control, typeof(IMelmevoModuleUIAttribute), null));
                Assert.Contains((short)3888, ((IMelmevoModuleUIAttribute)view.Metadata).UnitType);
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
