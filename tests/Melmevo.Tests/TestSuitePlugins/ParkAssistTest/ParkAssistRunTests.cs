using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.ParkAssistTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.ParkAssistTest
{
    /// <summary>
    /// Parking manoeuvres as a user runs them: a VBO file opened and scanned as the program opens
    /// it, a new Park Assist test (its settings made by the plug-in base: start on speed, end once
    /// stationary) with the start speed and the stationary time set, each record of the session
    /// passed to the pre-processing of the plug-in's service that the host's RecordsReceivedMain
    /// calls (which gives the record its TimeSinceStationary, counted from the first sample under
    /// 0.5 km/h, in the plug-in's context; RecordsReceivedMain itself holds a call to WPF's
    /// dispatcher, which Mono's WindowsBase lacks), then the records' samples to the test setups of
    /// the plug-in's own service, and the runs read by its run result.
    /// </summary>
    public class ParkAssistRunTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ParkAssistRun_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public async Task TwoApproachesToAStopEachHeldForTheEndTimeGiveTwoRuns()
        {
            // 10 Hz, twice: 5 km/h rising to 10 km/h in 1 s, falling to 0 km/h in 2 s (under 0.5
            // km/h at 3.0 s, so the stationary timer starts), then standing for 2 s.
            Directory.CreateDirectory(this.folder);
            string path = Path.Combine(this.folder, "park.vbo");
            var approach = VboRun.Speeds(5, (1, 5), (2, -5), (2, 0));
            VboRun.WriteVbo(path, approach.Concat(approach));
            var session = await VboRun.OpenAsync(path);

            var plugin = VboRun.NewTest(new ParkAssistTestViewModel());
            var settings = VboRun.Settings<ParkAssistSettiings>(plugin);
            settings.StartOnVal = 7.75;
            settings.EndOnVal = 1;

            MethodInfo preProcess = typeof(PluginServiceBase).GetMethod("OnRecordReceivedPreProcess", BindingFlags.NonPublic | BindingFlags.Instance);
            var records = session.GetAllRecords().ToList();
            foreach (var record in records)
            {
                preProcess.Invoke(plugin.GetService(), new object[] { plugin, session, record });
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));
            VboRun.Feed(new[] { setup }, new Collection<Sample>(records.Select(r => r.ToSample(session)).ToList()));

            // Each run starts at the first sample over 7.75 km/h, 0.6 s into the approach (8 km/h),
            // and ends stationary for 1 s at 4.0 s: 3.4 s over 8 to 10 km/h in 0.4 s (1.000 m) and 10
            // to 0 km/h in 2 s (2.778 m), 3.778 m.
            Assert.Equal(2, setup.Results.Count);
            foreach (var result in setup.Results)
            {
                var run = new ParkAssistTestResult();
                run.SetResultContentColumns(result);
                Assert.Equal(3.4, (double)run.Time.Value, 3);
                Assert.Equal(3.778, (double)run.Distance.Value, 2);
            }
        }

        [Fact]
        public void CaptureStartedInOneTestLeavesAnotherTestNotCapturing()
        {
            var first = VboRun.NewTest(new ParkAssistTestViewModel());
            var second = VboRun.NewTest(new ParkAssistTestViewModel());

            first.StartCaptureCommand.Execute(first.MySetting);

            Assert.True(VboRun.Settings<ParkAssistSettiings>(first).AcquiringSamples);
            Assert.False(VboRun.Settings<ParkAssistSettiings>(second).AcquiringSamples);
        }
    }
}
