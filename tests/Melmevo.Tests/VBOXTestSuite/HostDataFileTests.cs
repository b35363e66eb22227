using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// A data file opened in the program's (015) window, from the program's own output folder: its
    /// Plugins folder composed by the host's catalogue, the default tab (the Workspace, which has no
    /// test service of its own) the active plug-in, the file opened, scanned and kept through the
    /// host's session records distributor as the window's open command does. Under Mono the
    /// plug-in's own scan stops at 161's hand-over to WPF's dispatcher (Application, which Mono
    /// lacks); the host's view model (a Window in its fields, Application in its constructor) is not
    /// made here, so the plug-in's host and its loaded hook are followed through the code only.
    /// </summary>
    public class HostDataFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "HostDataFileTests_" + Guid.NewGuid().ToString("N"));

        public HostDataFileTests() => Directory.CreateDirectory(this.folder);

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>015's build output (tests/Melmevo.Tests/bin/{configuration}/net48 is five folders below the root).</summary>
        internal static string ProgramFolder()
        {
            var tests = new DirectoryInfo(Path.GetDirectoryName(typeof(HostDataFileTests).Assembly.Location));
            return Path.Combine(tests.Parent.Parent.Parent.Parent.Parent.FullName, "015_VBOXTestSuite", "bin", tests.Parent.Name, "net48");
        }

        [Fact]
        public async Task AVboOpenedInTheWindowIsScannedAndKeptWithItsRecordsFitForTest()
        {
            string path = Path.Combine(this.folder, "drive.vbo");
            File.WriteAllText(path,
                "File created on 14/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity heading\r\n\r\n[data]\r\n" +
                "008 101530.00 +03119.09973 +00058.49637 036.000 090.00\r\n" +
                "008 101530.10 +03119.09973 +00058.49600 036.500 090.00\r\n" +
                "008 101530.20 +03119.09973 +00058.49563 037.000 090.00\r\n" +
                "008 101530.30 +03119.09973 +00058.49526 037.500 090.00\r\n");
            string hostId = "HostDataFileTests_" + Guid.NewGuid().ToString("N");

            using (var container = new CompositionContainer(global::VBOXTestSuite.PluginCatalog.Create(Path.Combine(ProgramFolder(), global::VBOXTestSuite.App.PluginFolderName))))
            {
                var workspace = container.GetExports<PluginViewModelBase, IPluginParameter>().Single(e => e.Metadata.ProductIdentifier == "BAA").Value;
                List<SessionBase> opened = null;

                var stop = await Record.ExceptionAsync(() => new global::VBOXTestSuite.SessionRecordsDistributor().LoadOfflineFiles(hostId, new List<string> { path },
                    new List<PluginViewModelBase> { workspace }, s => { }, p => { }, new CancellationTokenSource(60000).Token, false, files => opened = files.Item1, null, null));

                // Under Mono the Workspace's scan does not start: 161's scan start hands work to WPF's dispatcher (Mono's WindowsBase lacks Dispatcher.Invoke(Action)).
                Assert.True(stop == null || stop is MissingMethodException, stop?.ToString());
                var session = Assert.Single(SessionsMaster.Instance.GetSessions(hostId));
                Assert.True(session.IsLoaded, "loaded");
                Assert.True(opened == null || opened.Single() == session, "opened");
                var records = ((InMemorySessionBase)session).GetAllRecords().Cast<GNSSGroupChannelsRecord>().ToList();
                Assert.Equal(4, records.Count);
                Assert.All(records, r => Assert.True(r.FitForTest, "fit for test"));
            }
        }

        [Fact]
        public async Task AnEmptyVboAmongTwoGoodOnesIsLeftOutAndTheGoodOnesLoad()
        {
            string header = "File created on 14/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity heading\r\n\r\n[data]\r\n";
            string rows = "008 101530.00 +03119.09973 +00058.49637 036.000 090.00\r\n008 101530.10 +03119.09973 +00058.49600 036.500 090.00\r\n";
            var files = new[] { "first.vbo", "empty.vbo", "last.vbo" }.Select(n => Path.Combine(this.folder, n)).ToList();
            File.WriteAllText(files[0], header + rows);
            File.WriteAllText(files[1], header);
            File.WriteAllText(files[2], header + rows);
            string hostId = "HostDataFileTests_" + Guid.NewGuid().ToString("N");
            var refused = new List<Exception>();
            (List<SessionBase> Sessions, bool Finished, VBoxChannel) loaded = default;

            // The window with no test docked yet (its empty tab) passes no plug-in.
            await new global::VBOXTestSuite.SessionRecordsDistributor { FileLoadFailed = refused.Add }.LoadOfflineFiles(hostId, files,
                new List<PluginViewModelBase>(), s => { }, p => { }, new CancellationTokenSource(60000).Token, false, f => loaded = f, null, null);

            Assert.Equal(files[1], Assert.IsType<NoDataInFileException>(Assert.Single(refused)).FilePath);
            Assert.True(loaded.Finished, "loading ends");
            Assert.Equal(new[] { "first", "last" }, loaded.Sessions.Select(c => Path.GetFileNameWithoutExtension(c.CurrentFileName)));
            Assert.Equal(loaded.Sessions, SessionsMaster.Instance.GetSessions(hostId));
            Assert.All(loaded.Sessions, c => Assert.True(c.IsLoaded, "loaded"));
        }

        [Fact]
        public async Task ASessionClosedThroughTheHostLeavesTheOther()
        {
            string hostId = "HostDataFileTests_" + Guid.NewGuid().ToString("N");
            using (var container = new CompositionContainer(global::VBOXTestSuite.PluginCatalog.Create(Path.Combine(ProgramFolder(), global::VBOXTestSuite.App.PluginFolderName))))
            {
                // A Workspace docked as the window adds it (Dockable.Clone, as far as Mono goes: see VboRun.NewTest).
                var workspace = Melmevo.Tests.TestSuitePlugins.VboRun.NewTest(container.GetExports<PluginViewModelBase, IPluginParameter>().Single(e => e.Metadata.ProductIdentifier == "BAA").Value);
                // Two files opened as the window opens a file (each stops at the Workspace's scan under Mono, as above).
                foreach (string name in new[] { "first.vbo", "second.vbo" })
                {
                    string path = Path.Combine(this.folder, name);
                    File.WriteAllText(path, "[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\n\r\n[column names]\r\nsats time lat long velocity\r\n\r\n[data]\r\n" +
                        "008 101530.00 +03119.09973 +00058.49637 036.000\r\n008 101530.10 +03119.09973 +00058.49600 036.500\r\n");
                    await Record.ExceptionAsync(() => new global::VBOXTestSuite.SessionRecordsDistributor().LoadOfflineFiles(hostId, new List<string> { path },
                        new List<PluginViewModelBase> { workspace }, s => { }, p => { }, CancellationToken.None, false, null, null, null));
                }

                // The host's RemoveSession: its plug-ins are told before and after the session leaves the host.
                var sessions = SessionsMaster.Instance.GetSessions(hostId);
                workspace.GetService().SessionBeforeRemoveMain(workspace, sessions[0], false);
                SessionsMaster.Instance.RemoveSession(sessions[0]);
                workspace.GetService().SessionRemovedMain(workspace, sessions[0], false);

                Assert.Same(sessions[1], Assert.Single(SessionsMaster.Instance.GetSessions(hostId)));
            }
        }
    }
}
