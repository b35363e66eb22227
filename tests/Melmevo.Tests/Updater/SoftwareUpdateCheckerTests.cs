using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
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
    
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Sha256Of(byte[] data)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        /// <summary>Serves the catalogue and one update file from the update server stand-in and points the checker at it.</summary>
        private IDisposable ServeUpdate(string entries, string fileName, byte[] file)
        {
            var served = Path.Combine(folder, "served");
            Directory.CreateDirectory(Path.Combine(served, "files"));
            File.WriteAllText(Path.Combine(served, "Catalogue.xml"), "<Catalogue>" + entries + "</Catalogue>");
            File.WriteAllBytes(Path.Combine(served, "files", fileName), file);
            var port = FreePort();
            SoftwareUpdateChecker.UpdateCatalogueUrl = $"http://127.0.0.1:{port}/Catalogue.xml";
            return UpdateServer.Program.Start(port, served);
        }

        private static List<SoftwareAndPluginInstallationEntity> CheckProgram(string id, Version running)
        {
            List<SoftwareAndPluginInstallationEntity> found = null;
            using (var done = new ManualResetEvent(false))
            {
                new SoftwareUpdateChecker(id, running, "VTS WiFi Data Collector")
                    .CheckUpdatesAsync((main, settings, docs) => { found = main; done.Set(); }, "");
                Assert.True(done.WaitOne(10000));
            }

            return found;
        }

        [Fact]
        public void NewerProgramInServedCatalogueIsFoundAndItsFileDownloadedAndChecked()
        {
            var file = Encoding.ASCII.GetBytes("setup of version 1.4");
            var name = "Setup" + Guid.NewGuid().ToString("N") + ".msi";
            using (ServeUpdate($"<Software id='VTS WIFI Data Collector' Version='1.4.0.0' DownloadUrl='{{BASE}}/files/{name}' Size='{file.Length}' SHA256='{Sha256Of(file)}'/>", name, file))
            {
                var update = Assert.Single(CheckProgram("VTS WIFI Data Collector", new Version(1, 3, 2, 0)));

                Assert.True(update.DownloadFile());
                try
                {
                    Assert.Equal(Path.Combine(Path.GetTempPath(), name), update.LocalPath);
                    Assert.Equal(file, File.ReadAllBytes(update.LocalPath));
                }
                finally
                {
                    File.Delete(update.LocalPath);
                }
            }
        }

        [Fact]
        public void VehicleDatabaseFileNotMatchingTheCatalogueHashIsRefusedAndTheOldPackageStays()
        {
            var package = Path.Combine(folder, "Vehicles.pkg");
            File.WriteAllText(package, "old package");
            var served = Encoding.ASCII.GetBytes("truncated package");
            using (ServeUpdate($"<Software id='VehicleEcuDatabase' Version='5.12' DownloadUrl='{{BASE}}/files/Vehicles.pkg' SHA256='{Sha256Of(Encoding.ASCII.GetBytes("whole package"))}'/>", "Vehicles.pkg", served))
            {
                var update = Assert.Single(SoftwareUpdateChecker.CheckVehicleEcuDatabase(10, folder, 5));

                Assert.False(update.DownloadFile());
                Assert.Null(update.LocalPath);
                Assert.Equal("old package", File.ReadAllText(package));
                Assert.Equal(new[] { package }, Directory.GetFiles(folder));
            }
        }

        [Fact]
        public void UpToDateServedCatalogueGivesNoUpdate()
        {
            var file = Encoding.ASCII.GetBytes("setup");
            using (ServeUpdate("<Software id='VTS WIFI Data Collector' Version='1.3.2.0' DownloadUrl='{BASE}/files/Setup.msi'/>", "Setup.msi", file))
            {
                Assert.Empty(CheckProgram("VTS WIFI Data Collector", new Version(1, 3, 2, 0)));
            }
        }
    }
}
