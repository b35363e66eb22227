using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Melmevo.Core.Updater;
using Xunit;

namespace Melmevo.Tests.Updater
{
    // One class, so the tests setting the shared catalogue address never run at the same time.
    public class SoftwareUpdateCheckerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "UpdaterTests" + Guid.NewGuid().ToString("N"));

        public SoftwareUpdateCheckerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            SoftwareUpdateChecker.UpdateCatalogueUrl = null;
            Directory.Delete(folder, true);
        }

        private void UseCatalogue(string xml)
        {
            var path = Path.Combine(folder, "Catalogue.xml");
            File.WriteAllText(path, xml);
            SoftwareUpdateChecker.UpdateCatalogueUrl = new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void VehicleDatabaseUpdateIsANewerFileOfTheSameCatalogueVersion()
        {
            UseCatalogue("<Catalogue><Software id='VehicleEcuDatabase' Version='5.12' Title='Vehicle database'/>"
                + "<Software id='VehicleEcuDatabase' Version='5.9'/><Software id='VehicleEcuDatabase' Version='4.20'/>"
                + "<Software id='VBoxSetup' Version='9.0'/></Catalogue>");

            var updates = SoftwareUpdateChecker.CheckVehicleEcuDatabase(10, folder, 5);

            Assert.Equal(new Version(5, 12), Assert.Single(updates).LatestVersion);
        }

        [Fact]
        public void UnreadableCatalogueGivesNoVehicleDatabaseAnswer()
        {
            UseCatalogue("<Catalogue><Software");

            Assert.Null(SoftwareUpdateChecker.CheckVehicleEcuDatabase(0, folder, 5));
        }

        [Fact]
        public void HostUpdateCheckReportsProgramAndNewerPlugins()
        {
            UseCatalogue("<Catalogue><Software id='VBoxSetup' Version='1.3.0' Title='VBox Setup'/>"
                + "<Software id='Module3i' Version='2.0.0'/><Software id='ModuleMini' Version='1.1.0'/></Catalogue>");
            var installed = new List<IUpdaterCompatiblePlugin>
            {
                new InstalledPlugin { PluginID = "Module3i", Version = new Version(1, 5, 0) },
                new InstalledPlugin { PluginID = "ModuleMini", Version = new Version(1, 1, 0) },
            };
            List<SoftwareAndPluginInstallationEntity> found = null;
            using (var done = new ManualResetEvent(false))
            {
                new SoftwareUpdateChecker("VBoxSetup", new Version(1, 2, 0), "VBox Setup", installed)
                    .CheckUpdatesAsync((main, settings, docs) => { found = main; done.Set(); }, "");
                Assert.True(done.WaitOne(10000));
            }

            Assert.Equal(2, found.Count);
            Assert.False(found[0].IsPlugin);
            Assert.Equal("Module3i", found[1].Id);
            Assert.True(found[1].IsPlugin);
        }
    }
}
