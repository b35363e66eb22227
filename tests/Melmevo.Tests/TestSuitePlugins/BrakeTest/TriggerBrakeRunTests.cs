using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.BrakeTest
{
    /// <summary>
    /// A brake trigger run found by the test conditions the trigger brake test builds with its
    /// default settings (speed at or above the minimum trigger speed and the brake trigger on, or
    /// the digital input off; the end where the speed falls below the end speed; the MFDD between 80 %
    /// and 10 % of the start speed), run by the test setup on made samples. The plug-in's settings,
    /// session data and run results hold WPF types (colours, brushes), so the conditions are made
    /// here as TriggerBrakeTestCondition and BrakeTestConditionBase make them.
    /// </summary>
    public class TriggerBrakeRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, bool brake)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            standard.Channels.Add(new MelmevoChannel("brake trigger", brake ? 1 : 0, VBoxChannel.BrakeTrigger));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        private static TestCondition Test(VBoxChannel channel, TriggerCondition condition, double value) =>
            new TestCondition(new MelmevoChannel(string.Empty, 0, channel), condition, value, true);

        [Fact]
        public void BrakingFrom108KmhAt7Point5MetresPerSecondSquaredGivesItsStoppingDistanceAndDeceleration()
        {
            var start = new AndCondition(new Collection<IEvaluatesToBoolean>
            {
                new OrCondition(new Collection<IEvaluatesToBoolean> { Test(VBoxChannel.Speed, TriggerCondition.GreaterThanOrEqual, 100) }),
                new OrCondition(new Collection<IEvaluatesToBoolean>
                {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger), TriggerCondition.True, true),
                    Test(VBoxChannel.Shx1DigitalInputState, TriggerCondition.False, 0)
                })
            });
            var end = new OrCondition(new Collection<IEvaluatesToBoolean> { Test(VBoxChannel.Speed, TriggerCondition.LessThan, 5) });
            var reset = new AndCondition(new Collection<IEvaluatesToBoolean>
            {
                new OrCondition(new Collection<IEvaluatesToBoolean> { Test(VBoxChannel.Speed, TriggerCondition.GreaterThanOrEqual, 100) }),
                new OrCondition(new Collection<IEvaluatesToBoolean> { Test(VBoxChannel.Shx1DigitalInputState, TriggerCondition.False, 0) })
            });
            var setup = new TestSetup(start, end, reset, null, null, null, null, false, new Collection<MelmevoChannel>(),
                new Mfdd(MfddStartEndType.Percent, 80, 10), null, null, true, false);

            // 10 Hz: 108 km/h (30 m/s) for 1 s, the brake trigger on from sample 10 and the speed
            // falling 2.7 km/h (0.75 m/s) a sample, 7.5 m/s2, to a stop at sample 50.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 55; i++)
            {
                double speed = i <= 10 ? 108 : System.Math.Max(0, 108 - (2.7 * (i - 10)));
                samples.Add(MakeSample(StartTime + (0.1 * i), speed, i >= 10));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            ITestResult result = Assert.Single(setup.Results);

            // The run starts at the trigger (108 km/h, 30 m/s) and ends at the first sample under 5
            // km/h: 2.7 km/h (0.75 m/s) at sample 49, 3.9 s later, over (30^2 - 0.75^2) / (2 x 7.5)
            // = 59.96 m. The MFDD, from 86.4 to 10.8 km/h, is the 7.5 m/s2 itself.
            Assert.Equal(StartTime + 1.0, (double)result.StartTime, 3);
            Assert.Equal(108.0, (double)result.StartOfTest.SpeedKmh, 2);
            Assert.Equal(3.9, (double)result.TestTime, 3);
            Assert.Equal(2.7, (double)result.EndOfTest.SpeedKmh, 2);
            Assert.Equal(59.96, (double)result.DistanceTravelled, 2);
            Assert.Equal(7.5, ((TestResult)result).Mfdd.Result.Value, 2);
        }
    }
}
