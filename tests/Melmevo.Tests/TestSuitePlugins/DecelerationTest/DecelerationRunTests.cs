using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DecelerationTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.DecelerationTest
{
    /// <summary>
    /// A braking run as a user sets one up: a new Deceleration test (its settings made by the
    /// plug-in base), the start and end speeds set, the run found by the test setups of the
    /// plug-in's own service and read by its run result as the grid's GotResult has it do.
    /// </summary>
    public class DecelerationRunTests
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
        public void StopFrom100To10KmhGivesItsTimeDistanceAndMeanDeceleration()
        {
            var plugin = VboRun.NewTest(new DecelerationTestViewModel());
            var settings = VboRun.Settings<DecelSettings>(plugin);
            settings.StartSpeed = 100;
            settings.EndSpeed = 10;

            // 10 Hz, 120 km/h falling by 2 km/h a sample: 100 km/h at sample 10, 10 km/h at sample 55.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 62; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 120 - (2 * i)));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));
            VboRun.Feed(new[] { setup }, samples);

            var run = new DecelTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // 4.5 s from 100 to 10 km/h; 90 km/h = 25 m/s lost in 4.5 s = 5.556 m/s2 = 0.5665 g; at a
            // mean 55 km/h (15.28 m/s) for 4.5 s the car covers 68.75 m.
            Assert.Equal(4.5, (double)run.Time.Value, 2);
            Assert.Equal(0.5665, System.Math.Abs((double)run.AvgAccel.Value), 4);
            Assert.Equal(68.75, (double)run.Distance.Value, 1);
        }
    }
}
