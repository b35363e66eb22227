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
    public class VbbSessionSaveTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sess-vbb-" + Guid.NewGuid().ToString("N"));

        public VbbSessionSaveTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>A GNSS group with one speed channel and a sample at each of the given seconds.</summary>
        private string WriteVbb(params (double seconds, double speed)[] samples)
        {
            string path = Path.Combine(folder, "run.vbb");
            var group = new VbbFile.ChannelGroupDefinition((byte)VbbFile.RecordId.Gnss, "GNSS", new List<VbbFile.ChannelInformationDefinition>
            {
                new VbbFile.ChannelInformationDefinition((byte)VbbFile.RecordId.Gnss, 1, "Speed", "Speed", "km/h", VbbFile.DataType.Double, 1, 0),
            });
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.AppendVbbHeader(new DateTime(2026, 12, 13), false).AppendVbbChannelGroups(new List<VbbFile.ChannelGroupDefinition> { group }, false);
                foreach (var (seconds, speed) in samples)
                {
                    writer.AppendVbbSampleGroup(group, (uint)(seconds * 10000), new[] { speed }, false);
                }
            }

            return path;
        }

        private static async Task<VbbSession> Open(string path) => (VbbSession)await new FileLoadService().OpenFileSessionAsync("host", path, null, new System.Threading.CancellationTokenSource(30000).Token, false);

        [Fact]
        public async Task SavedSessionLeavesOutTheRemovedRange()
        {
            var session = await Open(WriteVbb((100, 10), (101, 20), (102, 30)));
            Assert.Equal(3, session.GetAllRecords().Count());
            double start = (double)session.StartTime;
            session.RemoveDataInrange(start + 0.5, start + 1.5);

            string saved = Path.Combine(folder, "saved.vbb");
            var done = new TaskCompletionSource<Exception>();
            session.SaveAsVbb(saved, null, false, null, r => done.TrySetResult(r.exception));
            Assert.Null(await done.Task);
            session.Dispose();

            var reread = await Open(saved);
            Assert.Equal(new[] { 0.0, 2.0 }, reread.GetAllRecords().Select(r => r.GetUtcTimeIncludingDay() - (double)reread.StartTime));
        }
    }
}
