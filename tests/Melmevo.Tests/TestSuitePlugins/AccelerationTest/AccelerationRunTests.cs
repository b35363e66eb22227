using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.AccelerationTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.AccelerationTest
{
    /// <summary>
    /// An acceleration run as a user sets one up: a new Acceleration test (its settings made by the
    /// plug-in base), the start speed and end speed set, the run found by the test setups of the
    /// plug-in's own service, and its columns read by the plug-in's run result as the grid's
    /// GotResult has it do (see VboRun for where the host's path stops under Mono).
    /// </summary>
    public class AccelerationRunTests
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
        public void RunFrom20To100KmhGivesItsTimeDistanceEndSpeedAndMeanAcceleration()
        {
            var plugin = VboRun.NewTest(new AccelerationTestViewModel());
            var settings = VboRun.Settings<AccelSettings>(plugin);
            settings.StartValue = 20;
            settings.EndSpeed = 100;

            // 10 Hz: standing for 1 s, then 0 to 100 km/h in 10 s (1 km/h a sample), then 100 km/h.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 130; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), i < 10 ? 0 : i < 110 ? i - 10 : 100));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));
            VboRun.Feed(new[] { setup }, samples);

            var run = new AccelTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // 20 km/h at 3.0 s, 100 km/h at 11.0 s: 8.0 s; 80 km/h = 22.22 m/s in 8 s = 2.778 m/s2 =
            // 0.2833 g; (27.78^2 - 5.556^2) / (2 x 2.778) = 133.3 m.
            Assert.Equal(8.0, (double)run.Time.Value, 2);
            Assert.Equal(100.0, (double)run.EndSpeed.Value, 2);
            Assert.Equal(0.2833, (double)run.AvgAccel.Value, 4);
            Assert.Equal(133.3, (double)run.Distance.Value, 1);
        }
    }
}
