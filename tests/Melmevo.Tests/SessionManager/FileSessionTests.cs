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

        // Three records a second apart from 10:15:30, brake pressure 1.5, 2.5 and 3.5 bar.
        private static readonly string[] ThreeSeconds =
        {
            "008 101530.00 +03119.09973 +00058.49637 036.000 1.5",
            "008 101531.00 +03119.09980 +00058.49600 072.000 2.5",
            "008 101532.00 +03119.09990 +00058.49500 080.000 3.5",
        };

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
        public async Task VboFileOpensAsAnInMemorySessionWithItsTimesAndValues()
        {
            var session = (InMemorySessionBase)await Open(Write(string.Empty, ThreeSeconds));
            await session.ScanAsync();

            Assert.Equal("36930 36932", $"{(double?)session.StartTime} {(double?)session.EndTime}");
            var records = session.GetAllRecords().ToList();
            Assert.Equal(3, records.Count);
            Assert.Equal(2.5, records[1].GetChannelValue("brake pressure"));
        }
    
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
        public async Task RemovingATimeRangeDropsItsRecords()
        {
            var session = (InMemorySessionBase)await Open(Write(string.Empty, ThreeSeconds));
            await session.ScanAsync();

            session.RemoveSamplesInrange(36930.5, 36931.5);

            Assert.Equal(new[] { 1.5, 3.5 }, session.GetAllRecords().Select(r => r.GetChannelValue("brake pressure").Value));
        }

        [Fact]
        public async Task RemovingAChannelKeepsTheCalculatedChannelsAfterItOnTheirOwnValues()
        {
            var session = (InMemorySessionBase)await Open(Write(string.Empty, ThreeSeconds));
            await session.ScanAsync();

            session.RemoveChannel("brake pressure");

            Assert.Equal(new[] { 0.0, 1.0, 2.0 }, session.GetAllRecords().Select(r => r.GetChannelValue(Melmevo.FileRoutines.ChannelNames.ElapsedTime).Value));
        }

        [Fact]
        public async Task CepOfAOneRecordFileIsZero()
        {
            var session = (InMemorySessionBase)await Open(Write(string.Empty,
                "008 101530.00 +03119.09973 +00058.49637 036.000 1.5"));
            await session.ScanAsync();

            Assert.Equal(0, session.CalculateCEP(50));
        }

        [Fact]
        public async Task RecordsInARangeCanTakeTheFirstRecordPastItsEnd()
        {
            var session = (InMemorySessionBase)await Open(Write(string.Empty, ThreeSeconds));
            await session.ScanAsync();

            Assert.Equal(new[] { 2.5 }, session.GetRecordsInRange(36930.5, 36931.5, null).Select(r => r.GetChannelValue("brake pressure").Value));
            Assert.Equal(new[] { 2.5, 3.5 }, session.GetRecordsInRange(36930.5, 36931.5, null, true).Select(r => r.GetChannelValue("brake pressure").Value));
        }
    }
}
