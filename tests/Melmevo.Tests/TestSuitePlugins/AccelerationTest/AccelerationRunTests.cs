using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.AccelerationTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.AccelerationTest
{
    /// <summary>
    /// An acceleration run from a start speed to an end speed, found by the test conditions the
    /// plug-in builds for a speed start and a speed end (speed passing each value); the plug-in's run
    /// result takes its columns from the test setup's result as the grid's GotResult has it do
    /// (AccelSettings, the view model and the grid's columns hold WPF types, so the conditions are
    /// made here as AccelTestCondition makes them).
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

        private static OrCondition SpeedPasses(double kmh) => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, kmh, true)
        });

        [Fact]
        public void RunFrom20To100KmhGivesItsTimeDistanceEndSpeedAndMeanAcceleration()
        {
            var setup = new TestSetup(SpeedPasses(20), SpeedPasses(100), null, null, null, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);

            // 10 Hz, 10 km/h rising by 2 km/h a sample: 20 km/h at sample 5, 100 km/h at sample 45.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 60; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 10 + (2 * i)));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            var run = new AccelTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // 4.0 s from 20 to 100 km/h; 80 km/h = 22.22 m/s in 4 s = 5.556 m/s2 = 0.5665 g; at a mean
            // 60 km/h (16.67 m/s) for 4 s the car covers 66.67 m.
            Assert.Equal(4.0, (double)run.Time.Value, 2);
            Assert.Equal(100.0, (double)run.EndSpeed.Value, 2);
            Assert.Equal(0.5665, (double)run.AvgAccel.Value, 4);
            Assert.Equal(66.67, (double)run.Distance.Value, 0);
        }
    }
}
