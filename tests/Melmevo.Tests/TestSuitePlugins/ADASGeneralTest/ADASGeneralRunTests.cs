using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.ADASGeneralTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.ADASGeneralTest
{
    /// <summary>
    /// ADAS runs from a start trigger level to an end trigger level, found by the test setup the
    /// plug-in's own service makes from its settings (given as a user gives them), on a VBO file
    /// opened as the program opens it; each run result takes its columns from the setup's result
    /// as the grid's GotResult has it do.
    /// </summary>
    public class ADASGeneralRunTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "adas-run-" + Guid.NewGuid().ToString("N"));

        public ADASGeneralRunTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public async Task EachRunFrom50To80KmhStartsOnlyWhenTheSpeedComesUpThrough50Again()
        {
            // 30 km/h, up at 4 m/s2 (14.4 km/h a second) to 94.8, down to 22.8; then twice up at
            // 5 m/s2 (18 km/h a second) and down again.
            TestSetup setup = await RunsFrom50To80Kmh(VboRun.Speeds(30, (1, 0), (4.5, 14.4), (4, -18), (1, 0), (4, 18), (4, -18), (1, 0), (4, 18), (1, 0)));

            var runs = setup.Results.Select(r =>
            {
                var run = new ADASTestResult();
                run.SetResultContentColumns(r);
                return run;
            }).ToList();

            // 50 to 80 km/h (13.89 to 22.22 m/s): at 4 m/s2 2.083 s and (22.22^2 - 13.89^2) / 8 =
            // 37.61 m, 0.408 g; at 5 m/s2 1.667 s and 30.09 m.
            Assert.Equal(3, runs.Count);
            Assert.Equal(2.083, (double)runs[0].Time.Value, 3);
            Assert.Equal(37.61, (double)runs[0].Distance.Value, 1);
            Assert.Equal(0.408, (double)runs[0].AvgAccel.Value, 3);
            foreach (var run in runs.Skip(1))
            {
                Assert.Equal(1.667, (double)run.Time.Value, 3);
                Assert.Equal(30.09, (double)run.Distance.Value, 1);
                Assert.Equal(80.0, (double)run.EndSpeed.Value, 2);
            }
        }

        [Fact]
        public async Task PassBands_IncludeTheirThresholds_AndADistanceBandIsJudgedOnTheDistanceCovered()
        {
            // The one run, from 50 to 80 km/h (2.083 s, 37.61 m), of a drive at 30 km/h up at
            // 4 m/s2 to 94.8.
            var oneRun = VboRun.Speeds(30, (1, 0), (4.5, 14.4), (1, 0));

            TestSetup within = await RunsFrom50To80Kmh(oneRun, Band(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), 10, 200), Band(new MelmevoChannel("Distance", 0, "m"), 30, 40));
            Assert.Empty(within.Results.Single().ValidationErrors);

            TestSetup longer = await RunsFrom50To80Kmh(oneRun, Band(new MelmevoChannel("Distance", 0, "m"), 10, 20));
            Assert.Equal(TestStatus.ValidationFailed, longer.Results.Single().Status & TestStatus.ValidationFailed);
        }

        private static PassCondition Band(MelmevoChannel channel, double low, double high)
        {
            var band = new PassCondition { Channel = new ChannelInfo(channel, null) };
            band.ThresholdLow = low;
            band.ThresholdHigh = high;
            return band;
        }

        /// <summary>
        /// The setup that the plug-in's service makes for runs from 50 to 80 km/h with the pass
        /// conditions given, fed the drive's samples.
        /// </summary>
        private async Task<TestSetup> RunsFrom50To80Kmh(List<double> speedsKmh, params PassCondition[] passConditions)
        {
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".vbo");
            VboRun.WriteVbo(path, speedsKmh);
            var session = await VboRun.OpenAsync(path);

            var settings = new ADASGeneralSettings
            {
                StartConditionTriggerChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), null),
                EndConditionTriggerChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), null),
                EndConditionIncreasingTriggerMode = true,
            };
            settings.StartConditionTriggerValue = 50;
            settings.EndConditionTriggerValue = 80;
            foreach (var passCondition in passConditions)
            {
                settings.ADASPassConditions.Add(passCondition);
            }
            var plugin = new ADASGeneralTestViewModel();
            plugin.OverWriteSettings(settings);
            var setup = (TestSetup)((ITestService)plugin.GetService()).AllTestSetups(plugin, session, null, new List<TestConditionBase>()).Single();
            VboRun.Feed(session, new[] { setup });
            return setup;
        }
    }
}
