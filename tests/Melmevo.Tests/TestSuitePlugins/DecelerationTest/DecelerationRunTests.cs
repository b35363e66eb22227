using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DecelerationTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.DecelerationTest
{
    /// <summary>
    /// A braking run from a start speed down to an end speed, found by the test conditions the
    /// plug-in builds (speed falling to the start speed or below, then to the end speed or below); the
    /// plug-in's run result takes its columns from the test setup's result. DecelSettings derives from
    /// SettingsBase, which holds GateSettings (WPF brushes), so the conditions are made here as
    /// DecelTestCondition makes them.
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

        private static OrCondition Speed(TriggerCondition condition, double kmh) => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), condition, kmh)
        });

        [Fact]
        public void StopFrom100To10KmhGivesItsTimeDistanceAndMeanDeceleration()
        {
            var setup = new TestSetup(Speed(TriggerCondition.ValueLessThanOrEqualAndDecreasing, 100), Speed(TriggerCondition.ValueLessThanOrEqualAndDecreasing, 10),
                Speed(TriggerCondition.Equal, 100), null, Speed(TriggerCondition.Equal, 100), null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);

            // 10 Hz, 120 km/h falling by 2 km/h a sample: 100 km/h at sample 10, 10 km/h at sample 55.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 62; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 120 - (2 * i)));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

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
