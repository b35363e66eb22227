using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.AccelerationTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.AccelerationTest
{
    /// <summary>
    /// Acceleration runs from a start speed to an end speed, found by the test setup the plug-in's
    /// own service makes from its settings (given as a user gives them), on VBO files opened as the
    /// program opens them; each run result takes its columns from the setup's result as the grid's
    /// GotResult has it do. The run is reset only when the speed comes up through the start speed
    /// again, not while it stays above it.
    /// </summary>
    public class AccelerationRunTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "accel-run-" + Guid.NewGuid().ToString("N"));

        public AccelerationRunTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private async Task<List<AccelTestResult>> RunsAsync(string name, List<double> speedsKmh, double startKmh)
        {
            string path = Path.Combine(folder, name);
            VboRun.WriteVbo(path, speedsKmh);
            var session = await VboRun.OpenAsync(path);

            var settings = new AccelSettings { StartChannelOrGate = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed))), EndSpeed = 100 };
            settings.StartValue = startKmh;
            var plugin = new AccelerationTestViewModel();
            plugin.OverWriteSettings(settings);
            var setups = ((ITestService)plugin.GetService()).AllTestSetups(plugin, session, null, new List<TestConditionBase>());
            VboRun.Feed(session, setups);

            return setups.Cast<TestSetup>().Single().Results.Select(r =>
            {
                Assert.Equal(TestStatus.None, r.Status & TestStatus.Reset);
                var run = new AccelTestResult();
                run.SetResultContentColumns(r);
                return run;
            }).ToList();
        }

        [Theory]
        [InlineData(0, 9.95, 138.9, 0.2833)]
        [InlineData(20, 8.0, 133.3, 0.2833)]
        public async Task RunTo100KmhGivesItsTimeDistanceEndSpeedAndMeanAcceleration(double startKmh, double seconds, double metres, double g)
        {
            // Standing 1 s, then 10 km/h a second to 110 km/h. From 0 (a zero start speed is taken
            // as the 0.5 km/h minimum GPS speed, passed 0.05 s after the launch): 9.95 s, 138.9 m
            // at a mean 50 km/h; from 20 km/h: 8 s at a mean 60 km/h (16.67 m/s); both 0.2833 g
            // (27.78 m/s in 10 s).
            var run = Assert.Single(await RunsAsync("0 to 100.vbo", VboRun.Speeds(0, (1, 0), (11, 10), (1, 0)), startKmh));

            Assert.Equal(seconds, (double)run.Time.Value, 2);
            Assert.Equal(metres, (double)run.Distance.Value, 1);
            Assert.Equal(100.0, (double)run.EndSpeed.Value, 2);
            Assert.Equal(g, (double)run.AvgAccel.Value, 4);
        }

        [Fact]
        public async Task TwoRunsFromStandstillAreTwoResults()
        {
            // 0 to 100 km/h in 8 s (on to 112.5), down to a stop, then 0 to 100 km/h in 12 s; each
            // timed from 0.5 km/h, 0.04 s and 0.06 s after its launch.
            var runs = await RunsAsync("two runs.vbo", VboRun.Speeds(0, (1, 0), (9, 12.5), (9, -12.5), (1, 0), (13, 100 / 12d), (1, 0)), 0);

            Assert.Equal(2, runs.Count);
            Assert.Equal(7.96, (double)runs[0].Time.Value, 2);
            Assert.Equal(0.354, (double)runs[0].AvgAccel.Value, 3);
            Assert.Equal(11.94, (double)runs[1].Time.Value, 2);
            Assert.Equal(0.236, (double)runs[1].AvgAccel.Value, 3);
        }
    }
}
