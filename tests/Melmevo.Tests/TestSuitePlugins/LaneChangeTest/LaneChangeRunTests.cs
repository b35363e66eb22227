using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.LaneChangeTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.LaneChangeTest
{
    /// <summary>
    /// A lane change run from the start gate to the end gate, found by the test conditions the
    /// plug-in builds (the start gate's split starts and resets a run, the end gate's ends it); the
    /// plug-in's run result takes its columns from the test setup's result. LineChangeTestSettings
    /// derives from SettingsBase and its gates are GateSettings (a WPF Color), so the gates' split
    /// conditions are made here as GateSettings.SplitCondition makes them.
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

        private static OrCondition Gate(string caption, double latitude) => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(SplitType.Split, 20, new List<SplitPoint> { new SplitPoint(SplitType.Split, caption, Longitude, latitude, Longitude, latitude - 0.001) })
        });

        [Fact]
        public void RunFromTheStartGateToTheEndGateGivesItsTimeAndDistance()
        {
            Condition startGate = Gate("Start", 3120.0105);
            var setup = new TestSetup(startGate, Gate("End", 3120.0305), startGate, null, null, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);

            // 10 Hz northwards at 66.672 km/h (18.52 m/s), 0.001 minute of latitude (1.852 m) a
            // sample: the start gate lies halfway between samples 10 and 11, the end gate halfway
            // between samples 30 and 31.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 40; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 66.672, 3120.0 + (0.001 * i)));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            var run = new LaneChangeTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // 20 samples between the gates: 2.0 s at 18.52 m/s, 37.04 m.
            Assert.Equal(2.0, (double)run.Time.Value, 2);
            Assert.Equal(37.04, (double)run.Distance.Value, 0);
        }
    }
}
