using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Xunit;

namespace Melmevo.Tests.FileRoutines
{
    // Saving is not tried here: the coordinates' text formatting uses Microsoft.JScript, which Mono lacks.
    public class SplitFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fr-spl-" + Guid.NewGuid().ToString("N"));

        public SplitFileTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private List<SplitPoint> Load(string name, string text)
        {
            string path = Path.Combine(folder, name);
            System.IO.File.WriteAllText(path, text);
            List<SplitPoint> loaded = null;
            using (var done = new ManualResetEventSlim())
            {
                SplitFile.Load(path, e => { loaded = e.SplitPoints; done.Set(); });
                
                Assert.True(done.Wait(10000));
            }
            return loaded;
        }

        [Fact]
        public void SplFileLoadsStartFinishAndSplitsWithLongitudeSignTurned()
        {
            var loaded = Load("track.spl", "Start finish line and splits data file\r\n\r\n[Start finish]\r\n-58.5 3119.1 -58.4 3119.0\r\n\r\n" +
                "[Finish]\r\n0 0 0 0\r\n\r\n[Split 1 ¬ Turn one]\r\n60.25 3120.5 60.2 3120.4\r\n\r\n[Split 2]\r\n0 0 0 0\r\n");

            Assert.Equal(2, loaded.Count);
            Assert.Equal(SplitType.StartFinish, loaded[0].Type);
            Assert.Equal(58.5, (double)loaded[0].LongitudeMinutes, 6);
            Assert.Equal(3119.0, (double)loaded[0].LatitudeMinutesMinus10, 6);
            Assert.Equal(SplitType.Split, loaded[1].Type);
            Assert.Equal(-60.25, (double)loaded[1].LongitudeMinutes, 6);
            Assert.Equal("Turn one", loaded[1].Name.Trim());
        }

        [Fact]
        public void DsfFileHoldsMinutesTimesOneHundredThousand()
        {
            var loaded = Load("track.dsf", "[Finish]\r\n5812346 311950000 5810000 311940000\r\n");

            Assert.Equal(SplitType.Finish, Assert.Single(loaded).Type);
            Assert.Equal(58.12346, (double)loaded[0].LongitudeMinutes, 6);
            Assert.Equal(3119.5, (double)loaded[0].LatitudeMinutes, 6);
        }

        [Fact]
        public void AFailedLoadIsReportedAsAnError()
        {
            var routines = new Melmevo.FileRoutines.FileRoutines();
            SplitFileStatusCompleteEventArgs status = null;
            using (var done = new ManualResetEventSlim())
            {
                routines.SplitFileStatusComplete += (s, e) => { status = e; done.Set(); };
                routines.LoadSplitFile(Path.Combine(folder, "missing.spl"));

                Assert.True(done.Wait(10000));
            }
            Assert.Equal(FileStatus.ErrorLoadingFile, status.Info.Result);
        }
    }
}
