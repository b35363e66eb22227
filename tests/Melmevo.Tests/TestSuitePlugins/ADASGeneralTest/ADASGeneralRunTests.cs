using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.ADASGeneralTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.ADASGeneralTest
{
    /// <summary>
    /// ADAS runs as a user sets them up: a new ADAS General test (its settings made by the plug-in
    /// base), started by the speed rising to 50 km/h and ended by it reaching 80 km/h, the runs
    /// found by the test setups of the plug-in's own service and read by its run result as the
    /// grid's GotResult has it do. Both conditions are levels, so each run after the first starts
    /// only once the speed has fallen under the start again.
    /// </summary>
    public class ADASGeneralRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        [Fact]
        public void ThreeRunsFrom50To80KmhGiveThreeResults()
        {
            var plugin = VboRun.NewTest(new ADASGeneralTestViewModel());
            var settings = VboRun.Settings<ADASGeneralSettings>(plugin);
            var speed = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.SpeedOverGround), null);
            settings.StartConditionTriggerChannel = speed;
            settings.StartConditionIncreasingTriggerMode = true;
            settings.StartConditionTriggerValue = 50;
            settings.EndConditionTriggerChannel = speed;
            settings.EndConditionIncreasingTriggerMode = true;
            settings.EndConditionTriggerValue = 80;

            // 10 Hz from 40 km/h: up to 90 km/h at 4 m/s2, down to 40 km/h at 2 m/s2, then twice up
            // at 5 m/s2 and down again.
            var speeds = new System.Collections.Generic.List<double> { 40 };
            foreach (double up in new[] { 4.0, 5.0, 5.0 })
            {
                while (speeds.Last() < 90) { speeds.Add(System.Math.Min(90, speeds.Last() + (up * 0.36))); }
                while (speeds.Last() > 40) { speeds.Add(System.Math.Max(40, speeds.Last() - (2 * 0.36))); }
            }

            var samples = new Collection<Sample>();
            for (int i = 0; i < speeds.Count; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), speeds[i]));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));
            VboRun.Feed(new[] { setup }, samples);

            var runs = setup.Results.Select(r => { var run = new ADASTestResult(); run.SetResultContentColumns(r); return run; }).ToList();
            Assert.Equal(3, runs.Count);

            // 30 km/h = 8.333 m/s at 4 m/s2: 2.083 s and (22.22^2 - 13.89^2) / 8 = 37.61 m, 0.408 g;
            // at 5 m/s2: 1.667 s and 30.09 m.
            Assert.Equal(2.083, (double)runs[0].Time.Value, 3);
            Assert.Equal(37.61, (double)runs[0].Distance.Value, 1);
            Assert.Equal(0.408, (double)runs[0].AvgAccel.Value, 3);
            Assert.All(runs.Skip(1), run => Assert.Equal(1.667, (double)run.Time.Value, 3));
            Assert.All(runs.Skip(1), run => Assert.Equal(30.09, (double)run.Distance.Value, 1));
        }
    }
}
