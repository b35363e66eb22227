using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.LateralAquaplaneTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.LateralAquaplaneTest
{
    /// <summary>
    /// A lateral aquaplane run as a user sets one up: a new Lateral Aquaplane test (its settings
    /// made by the plug-in base), the start of test and start of bath gates marked, the run to end
    /// at the set distance after its start (the settings' "Test Ends At Distance After TSP (m)",
    /// not at the end of the water bath); the run found by the test setup the plug-in's own
    /// service makes from LatAquaplaneCondition for the session's data (starting at the start of
    /// bath gate): its entry speed, time and distance. The run result's lateral acceleration
    /// is read from the session's records through its grid area, whose session info needs the
    /// WPF application, so it is not reached here.
    /// </summary>
    public class LateralAquaplaneRunTests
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

        private static GateSettings Gate(string key, double latitude) => new GateSettings(20, new SplitPoint(SplitType.Split, key, Longitude, latitude, Longitude, latitude - 0.001)) { Key = key };

        [Fact]
        public void RunEndsAtTheSetDistanceAfterItsStart()
        {
            // 10 Hz northwards, 10 m/s (36 km/h) gaining 2 m/s2 (0.72 km/h a sample): 12 m/s
            // (43.2 km/h) at 1.0 s, 11 m on, where the start of bath gate is marked; the start of
            // test gate lies between 0.3 and 0.4 s.
            var latitudes = new double[40];
            var samples = new Collection<Sample>();
            for (int i = 0; i < latitudes.Length; i++)
            {
                double t = 0.1 * i;
                latitudes[i] = 3120.0 + (((10 * t) + (t * t)) / 1852);
                samples.Add(MakeSample(StartTime + t, 36 + (0.72 * i), latitudes[i]));
            }

            var plugin = VboRun.NewTest(new LateralAquaplaneViewModel());
            var settings = VboRun.Settings<LatAquaplaneSettings>(plugin);
            settings.Gates.Add(Gate("StartOfTest", (latitudes[3] + latitudes[4]) / 2));
            settings.Gates.Add(Gate("StartOfBath", latitudes[10]));
            settings.TestEndsAtEndOfWaterBath = false;
            settings.TestEndsAtDistance = 20;
            var conditions = new List<TestConditionBase>();
            var setups = ((ITestService)plugin.GetService()).AllTestSetups(plugin, null, new LatAquaplaneSessionData(), conditions);
            VboRun.Feed(setups, samples);

            var run = Assert.Single(((TestSetup)setups[conditions.FindIndex(c => c is LatAquaplaneCondition)]).Results);

            // From 12 m/s at 2 m/s2 the car has covered 12t + t^2: 18.76 m at 1.4 s and 20.25 m at
            // 1.5 s, the first sample over 20 m, where it runs at 12 + 2 x 1.5 = 15 m/s = 54 km/h.
            Assert.Equal(43.2, (double)run.StartOfTest.SpeedKmh, 2);
            Assert.Equal(1.5, (double)run.TestTime, 3);
            Assert.Equal(20.25, (double)run.DistanceTravelled, 2);
            Assert.Equal(54.0, (double)run.EndOfTest.SpeedKmh, 2);
        }
    }
}
