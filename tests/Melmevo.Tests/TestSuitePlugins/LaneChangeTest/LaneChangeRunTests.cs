using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.LaneChangeTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.LaneChangeTest
{
    /// <summary>
    /// A lane change run as a user sets one up: a new Lane Change test (its settings made by the
    /// plug-in base), its start and end gates set, the run found by the test setups of the
    /// plug-in's own service (the start gate's split starts and resets a run, the end gate's ends
    /// it); the plug-in's run result takes its columns from the test setup's result.
    /// </summary>
    public class LaneChangeRunTests
    {
        private const double StartTime = 36000.0;
        private const double Longitude = -60.0;

        private static Sample MakeSample(double time, double speedKmh, double latitude)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", latitude, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", Longitude, VBoxChannel.Longitude));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        private static GateSettings Gate(string caption, double latitude) => new GateSettings(20, new SplitPoint(SplitType.Split, caption, Longitude, latitude, Longitude, latitude - 0.001));

        [Fact]
        public void RunFromTheStartGateToTheEndGateGivesItsTimeAndDistance()
        {
            var plugin = VboRun.NewTest(new LaneChangeTestViewModel());
            var settings = VboRun.Settings<LineChangeTestSettings>(plugin);
            settings.StartGate = Gate("Start", 3120.0105);
            settings.EndGate = Gate("End", 3120.0305);
            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));

            // 10 Hz northwards at 66.672 km/h (18.52 m/s), 0.001 minute of latitude (1.852 m) a
            // sample: the start gate lies halfway between samples 10 and 11, the end gate halfway
            // between samples 30 and 31.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 40; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 66.672, 3120.0 + (0.001 * i)));
            }

            VboRun.Feed(new[] { setup }, samples);

            var run = new LaneChangeTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // 20 samples between the gates: 2.0 s at 18.52 m/s, 37.04 m.
            Assert.Equal(2.0, (double)run.Time.Value, 2);
            Assert.Equal(37.04, (double)run.Distance.Value, 0);
        }
    }
}
