using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.LongitudinalAquaplaneTest
{
    /// <summary>
    /// A longitudinal aquaplane pass over the three gates the user captures (start of test, start
    /// of bath, end of bath), found by the test setups the plug-in's service makes from its
    /// approach and bath conditions: the approach runs from the start-of-test line to the
    /// bath, the bath run from the bath's start line to its end. The run results read their
    /// columns from the session, whose information needs the WPF application, so the runs are
    /// checked as the test setups found them.
    /// </summary>
    public class LongAquaplaneRunTests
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

        private static GateSettings Gate(string key, double latitude)
        {
            var gate = new GateSettings(20) { Key = key, Caption = key };
            gate.SetFirstPoint(latitude, Longitude, 0);
            gate.SetSecondPoint(latitude - 0.001, Longitude, 0);
            return gate;
        }

        [Fact]
        public void PassGoesFromTheStartOfTestLineToTheBathAndOverTheBathToItsEndLine()
        {
            var plugin = VboRun.NewTest(new LongitudinalAquaplaneViewModel());
            var settings = VboRun.Settings<LongAquaplaneSettings>(plugin);
            settings.Gates.Add(Gate("StartOfTest", 3120.0105));
            settings.Gates.Add(Gate("StartOfBath", 3120.0305));
            settings.Gates.Add(Gate("EndOfBath", 3120.0605));
            var conditions = new List<TestConditionBase>();
            var setups = ((ITestService)plugin.GetService()).AllTestSetups(plugin, null, new LongAquaplaneSessionData(), conditions).Cast<TestSetup>().ToList();

            // 10 Hz northwards at 66.672 km/h (18.52 m/s), 0.001 minute of latitude (1.852 m) a
            // sample: the lines lie halfway between samples 10 and 11, 30 and 31, 60 and 61.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 70; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 66.672, 3120.0 + (0.001 * i)));
            }

            foreach (var setup in setups)
            {
                for (int i = 0; i < samples.Count; i++)
                {
                    setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
                }
            }

            // The approach: 20 samples, 2.0 s and 37.04 m from 1.05 s; the bath: 30 samples,
            // 3.0 s and 55.56 m from 3.05 s.
            TestResult approach = Assert.Single(setups[conditions.FindIndex(c => c is LongAquaplanePreValidationCondition)].Results);
            TestResult bath = Assert.Single(setups[conditions.FindIndex(c => c is LongAquaplaneCondition)].Results);
            Assert.Equal(StartTime + 1.05, (double)approach.StartTime, 3);
            Assert.Equal(2.0, (double)approach.TestTime, 3);
            Assert.Equal(StartTime + 3.05, (double)bath.StartTime, 3);
            Assert.Equal(3.0, (double)bath.TestTime, 3);
            Assert.Equal(55.56, (double)bath.DistanceTravelled, 1);
        }
    }
}
