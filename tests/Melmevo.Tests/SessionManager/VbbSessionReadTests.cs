using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.SessionManager;
using Xunit;

namespace Melmevo.Tests.SessionManager
{
    public class VbbSessionReadTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sess-vbbread-" + Guid.NewGuid().ToString("N"));

        public VbbSessionReadTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private static VbbFile.ChannelInformationDefinition Channel(VbbFile.RecordId group, byte id, string key, string units) =>
            new VbbFile.ChannelInformationDefinition((byte)group, id, key, key, units, VbbFile.DataType.Double, 1, 0);

        /// <summary>
        /// A GNSS group (latitude and longitude in minutes, speed) with a record at each of the seconds
        /// given, and an analogue group (brake) with records half a second after each.
        /// </summary>
        private string WriteVbb(params (double seconds, double speed)[] samples)
        {
            string path = Path.Combine(folder, "run.vbb");
            var gnss = new VbbFile.ChannelGroupDefinition((byte)VbbFile.RecordId.Gnss, "GNSS", new List<VbbFile.ChannelInformationDefinition>
            {
                Channel(VbbFile.RecordId.Gnss, 2, "latitude", "min"),
                Channel(VbbFile.RecordId.Gnss, 3, "longitude", "min"),
                Channel(VbbFile.RecordId.Gnss, 0x40, "Wheel speed", "km/h"),
            });
            var analogue = new VbbFile.ChannelGroupDefinition((byte)VbbFile.RecordId.Analogues, "Analogue", new List<VbbFile.ChannelInformationDefinition>
            {
                Channel(VbbFile.RecordId.Analogues, 1, "Brake", "bar"),
            });
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.AppendVbbHeader(new DateTime(2026, 12, 13), false).AppendVbbChannelGroups(new List<VbbFile.ChannelGroupDefinition> { gnss, analogue }, false);
                foreach (var (seconds, speed) in samples)
                {
                    writer.AppendVbbSampleGroup(gnss, (uint)(seconds * 10000), new[] { 3120.0 + seconds / 60, -60.0, speed }, false);
                    writer.AppendVbbSampleGroup(analogue, (uint)((seconds + 0.5) * 10000), new[] { speed / 10 }, false);
                }
            }

            return path;
        }

        private static async Task<VbbSession> Open(string path) => (VbbSession)await new FileLoadService().OpenFileSessionAsync("host", path, null, new System.Threading.CancellationTokenSource(30000).Token, false);

        private static Melmevo.DataSource.MelmevoChannel ChannelOf(VbbSession session, string key) => session.AllAvailableChannels.First(c => c.ChannelKey == key).ToMelmevoChannel();

        private static List<(double time, double value)> Read(VbbSession session, string primaryKey, string otherKey = null, double? start = null, double? end = null)
        {
            var primary = ChannelOf(session, primaryKey);
            var other = otherKey == null ? null : ChannelOf(session, otherKey);
            return session.GetRecordsInRangeAgainstPrimaryChannel(primary, other == null ? null : new List<Melmevo.DataSource.MelmevoChannel> { other }, null, start, end)
                .Select(r => (r.GetUtcTimeIncludingDay() - (double)session.StartTime, r.GetChannelValue(other ?? primary).Value))
                .ToList();
        }

        [Fact]
        public async Task SavedVbbFileReadsBackAgainstAPrimaryChannel()
        {
            var session = await Open(WriteVbb((100, 10), (101, 20), (102, 30)));
            string saved = Path.Combine(folder, "saved.vbb");
            var done = new TaskCompletionSource<Exception>();
            session.SaveAsVbb(saved, null, false, null, r => done.TrySetResult(r.exception));
            Assert.Null(await done.Task);
            session.Dispose();

            var reread = await Open(saved);
            Assert.Equal(new[] { (0.0, 10.0), (1.0, 20.0), (2.0, 30.0) }, Read(reread, "Wheel speed"));
        }

        [Fact]
        public async Task RecordsKeepToTheTimeRangeAskedForAndLeaveOutRemovedRanges()
        {
            var session = await Open(WriteVbb((100, 10), (101, 20), (102, 30), (103, 40), (104, 50), (105, 60)));
            double start = (double)session.StartTime;
            session.RemoveDataInrange(start + 2.5, start + 3.5);

            Assert.Equal(new[] { 1.0, 2.0, 4.0 }, Read(session, "Wheel speed", start: start + 1, end: start + 4).Select(r => r.time));
        }

        [Fact]
        public async Task AnotherGroupIsInterpolatedAtThePrimaryChannelsTimes()
        {
            // the brake is logged half a second after each GNSS record: 1 bar at 100.5 s, 2 at 101.5 s, 3 at 102.5 s
            var session = await Open(WriteVbb((100, 10), (101, 20), (102, 30)));

            Assert.Equal(new[] { (0.0, 1.0), (1.0, 1.5), (2.0, 2.5) }, Read(session, "Wheel speed", "Brake"));
        }

        [Fact]
        public async Task GnssRecordsAfterTheClockStepsBackAreSkipped()
        {
            // the GNSS clock steps back at the fourth record; that record and the next one are not given
            var session = await Open(WriteVbb((100, 10), (101, 20), (102, 30), (101.5, 99), (103, 40), (104, 50)));

            Assert.Equal(new[] { 10.0, 20.0, 30.0, 50.0 }, Read(session, "Wheel speed").Select(r => r.value));
        }

        [Fact]
        public async Task AVbbSessionMapsToTheVbbService()
        {
            var session = await Open(WriteVbb((100, 10), (101, 20)));
            var map = typeof(SessionServiceMapper).GetMethod("Map", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(SessionBase) }, null);

            object service = map.Invoke(SessionServiceMapper.Mapper, new object[] { session });

            Assert.Equal("VbbSessionService", service?.GetType().Name);
        }

        [Fact]
        public async Task PositionsComeFromTheLatitudeAndLongitudeInMinutes()
        {
            var session = await Open(WriteVbb((100, 10), (101, 20)));

            var positions = session.GetPositions(out var otherVehicles);

            Assert.Empty(otherVehicles);
            Assert.Equal(new[] { 100.0, 101.0 }, positions.Keys.Select(k => (double)k));
            var first = positions.Values.First().LatLong.Value;
            Assert.Equal((3120.0 + 100.0 / 60) / 60 * Math.PI / 180, first.Latitude, 9);
            Assert.Equal(-1.0 * Math.PI / 180, first.Longitude, 9);
            // one second later the latitude is a sixtieth of a minute more: about 30.9 m north of the first position
            var second = positions.Values.Last().XYPoint.Value;
            Assert.InRange(second.North, 30.5, 31.5);
            Assert.InRange(second.East, -0.5, 0.5);
        }
    }
}
