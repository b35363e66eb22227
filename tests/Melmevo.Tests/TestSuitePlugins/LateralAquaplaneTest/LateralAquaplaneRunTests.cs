using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.LateralAquaplaneTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.LateralAquaplaneTest
{
    /// <summary>
    /// A lateral aquaplane run that ends at the set distance after its start (the settings' "Test
    /// Ends At Distance After TSP (m)", not at the end of the water bath), found by the end
    /// condition LatAquaplaneCondition builds: its entry speed, time and distance. The start (a
    /// gate line in the plug-in) is a speed crossing here. The run result's lateral acceleration
    /// is read from the session's records through its grid area, whose session info needs the
    /// WPF application, so it is not reached here.
    /// </summary>
    public class LateralAquaplaneRunTests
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
        public void RunEndsAtTheSetDistanceAfterItsStart()
        {
            var settings = new LatAquaplaneSettings { TestEndsAtEndOfWaterBath = false, TestEndsAtDistance = 20 };
            TestConditionBase condition = new LatAquaplaneCondition(settings, null);
            var start = new OrCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, 43.2, true)
            });
            var setup = new TestSetup(start, condition.EndCondition, null, null, null, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);

            // 10 Hz, 10 m/s (36 km/h) gaining 2 m/s2 (0.72 km/h a sample): 12 m/s (43.2 km/h) at 1.0 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 40; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 36 + (0.72 * i)));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            var run = Assert.Single(setup.Results);

            // From 12 m/s at 2 m/s2 the car has covered 12t + t^2: 18.76 m at 1.4 s and 20.25 m at
            // 1.5 s, the first sample over 20 m, where it runs at 12 + 2 x 1.5 = 15 m/s = 54 km/h.
            Assert.Equal(43.2, (double)run.StartOfTest.SpeedKmh, 2);
            Assert.Equal(1.5, (double)run.TestTime, 3);
            Assert.Equal(20.25, (double)run.DistanceTravelled, 2);
            Assert.Equal(54.0, (double)run.EndOfTest.SpeedKmh, 2);
        }
    }
}
