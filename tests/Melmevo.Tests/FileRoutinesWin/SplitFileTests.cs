using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Xunit;

namespace Melmevo.Tests.FileRoutinesWin
{
    public class SplitFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "frwin-spl-" + Guid.NewGuid().ToString("N"));

        public SplitFileTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private static SplitFile.LoadCompleteEventArgs LoadAndWait(string path)
        {
            SplitFile.LoadCompleteEventArgs result = null;
            using (var done = new ManualResetEventSlim())
            {
                SplitFile.Load(path, e => { result = e; done.Set(); });
                Assert.True(done.Wait(10000));
            }
            return result;
        }

        [Fact]
        public void SplFileIsLoadedAsSplitPoints()
        {
            // SPL files store longitude with the opposite sign; the loader turns it back.
            string path = Path.Combine(folder, "track.SPL");
            File.WriteAllText(path, "Start finish line and splits data file\r\n\r\n[Start finish]\r\n-58.496370 +3119.099730 -58.496000 +3119.099800\r\n\r\n" +
                "[Finish]\r\n+0.000000 +0.000000 +0.000000 +0.000000\r\n\r\n[Split 1]\r\n-58.610000 +3119.200000 -58.609500 +3119.199000\r\n\r\n");

            var loaded = LoadAndWait(path);

            Assert.Equal(path, loaded.TheFile.FullName);
            Assert.Equal(2, loaded.SplitPoints.Count);
            Assert.Equal(SplitType.StartFinish, loaded.SplitPoints[0].Type);
            Assert.Equal(SplitType.Split, loaded.SplitPoints[1].Type);
            Assert.Equal(58.61, (double)loaded.SplitPoints[1].LongitudeMinutes, 6);
            Assert.Equal(3119.199, (double)loaded.SplitPoints[1].LatitudeMinutesMinus10, 6);
        }
    }
}
