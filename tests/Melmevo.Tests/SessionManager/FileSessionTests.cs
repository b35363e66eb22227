using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.SessionManager;
using Xunit;

namespace Melmevo.Tests.SessionManager
{
    public class FileSessionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sess-vbo-" + Guid.NewGuid().ToString("N"));

        public FileSessionTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private string Write(string extraSections, params string[] rows)
        {
            string path = Path.Combine(folder, "run.vbo");
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nbrake pressure\r\n\r\n" +
                "[channel units]\r\n\r\n\r\n\r\n\r\n\r\nbar\r\n\r\n" + extraSections +
                "[column names]\r\nsats time lat long velocity brake_pressure\r\n\r\n[data]\r\n" + string.Join("\r\n", rows) + "\r\n");
            return path;
        }

        private static Task<SessionBase> Open(string path) => new FileLoadService().OpenFileSessionAsync("host", path, null, new System.Threading.CancellationTokenSource(30000).Token, false);

        [Fact]
        public async Task SessionDataOfTheFileIsReadIgnoringCaseAndWrittenBackAsVboLines()
        {
            var session = (InMemorySessionBase)await Open(Write("[SessionData]\r\nDriver:Ann\r\n\r\n",
                "008 101530.00 +03119.09973 +00058.49637 036.000 1.5"));

            Assert.Equal("Ann", session.GetSessionData("driver"));
            session.SetSessionData("DRIVER", "Bob\r\nSmith");
            Assert.Equal(new[] { "Driver:Bob<CRLF>Smith" }, session.GetSessionDataItemsForVboFile());
        }

        [Fact]
        public async Task FileWithoutDataRowsIsRefused()
        {
            await Assert.ThrowsAsync<NoDataInFileException>(() => Open(Write(string.Empty)));
        }
    }
}
