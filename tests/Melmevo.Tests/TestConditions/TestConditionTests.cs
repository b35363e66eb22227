using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Xunit;

namespace Melmevo.Tests.TestConditions
{
    public class TestConditionTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double latitude = 0, double longitude = 0)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", latitude, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", longitude, VBoxChannel.Longitude));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        private static OrCondition SpeedCrosses(double kmh) => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, kmh)
        });

        // 10 Hz: up from 5 km/h by 10 a sample to 95, ten samples at 95, then down by 10 a sample.
        private static Collection<Sample> RunUpHoldAndDown()
        {
            var samples = new Collection<Sample>();
            for (int i = 0; i < 30; i++)
            {
                double speed = i < 10 ? 5 + (10 * i) : i < 20 ? 95 : 95 - (10 * (i - 19));
                samples.Add(MakeSample(StartTime + (0.1 * i), speed));
            }

            return samples;
        }

        private static TestSetup Run(Collection<Sample> samples, Condition start, Condition end, Condition reset = null, Condition preStart = null)
        {
            var setup = new TestSetup(start, end, reset, null, preStart, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);
            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            return setup;
        }

        [Fact]
        public void SpeedConditionTriggersWhereTheSpeedCrossesBetweenTwoSamples()
        {
            var condition = new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, 50);

            Assert.True(condition.Evaluate(VBoxType.VBox3i, MakeSample(100.1, 55), MakeSample(100.0, 45), 100.1, 100.0, 0, 0, 10));
            Assert.Equal(100.05, (double)condition.EventTime, 6);
        }

        [Fact]
        public void GateConditionTriggersWhereTheTrackCrossesTheGate()
        {
            const double Step = 0.003, SplitLatitude = 3120.0, SplitLongitude = -60.0;
            var gate = SplitPoint.GetEcefSplitPoint(SplitLatitude, SplitLongitude, SplitLatitude - Step, SplitLongitude, 20, SplitType.SplitFinish, "Finish");
            var condition = new TestCondition(SplitType.SplitFinish, 20, new List<SplitPoint> { gate });

            bool met = condition.Evaluate(VBoxType.VBox3i, MakeSample(10.0, 40, SplitLatitude + Step, SplitLongitude), MakeSample(9.0, 40, SplitLatitude - Step, SplitLongitude), 10.0, 9.0, 0, 0, 1);

            Assert.True(met);
            Assert.Equal(9.5, (double)condition.EventTime, 3);
        }

        [Fact]
        public void OrConditionReportsTheEarliestOfItsMetConditions()
        {
            var condition = new OrCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, 54),
                new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, 46),
            });

            Assert.True(condition.Evaluate(VBoxType.VBox3i, MakeSample(100.1, 55), MakeSample(100.0, 45), 100.1, 100.0, 0, 0, 10));
            Assert.Equal(100.01, (double)condition.EventTime, 6);
        }

        [Fact]
        public void TestRunsFromTheStartCrossingToTheEndCrossing()
        {
            TestSetup setup = Run(RunUpHoldAndDown(), SpeedCrosses(50), SpeedCrosses(30));

            TestResult result = Assert.Single(setup.Results);
            Assert.False(result.TestWasReset);
            Assert.Equal(StartTime + 0.45, (double)result.StartTime, 6);
            Assert.Equal(StartTime + 2.55, (double)result.EndTime, 6);
            Assert.Equal(2.1, (double)result.TestTime, 6);
            // 168.25 km/h·s over the run, less the straight-line steps at both crossings.
            Assert.Equal(46.67, (double)result.DistanceTravelled, 2);
            Assert.Equal(50, (double)result.StartOfTest.SpeedKmh, 6);
            Assert.Equal(TestStatus.None, setup.Status & TestStatus.StartConditionMet);
        }

        [Fact]
        public void ResetConditionEndsTheRunAsAReset()
        {
            TestSetup setup = Run(RunUpHoldAndDown(), SpeedCrosses(50), SpeedCrosses(30), reset: SpeedCrosses(90));

            // The reset run, then a new run from the start crossing on the way down.
            Assert.Equal(2, setup.Results.Count);
            Assert.True(setup.Results[0].TestWasReset);
            Assert.Equal(StartTime + 0.85, (double)setup.Results[0].EndTime, 6);
            Assert.False(setup.Results[1].TestWasReset);
        }

        [Fact]
        public void StartIsIgnoredUntilThePreStartConditionIsMet()
        {
            // The pre-start speed is never reached, so the start crossings do not start a run.
            TestSetup setup = Run(RunUpHoldAndDown(), SpeedCrosses(50), SpeedCrosses(30), preStart: SpeedCrosses(120));

            Assert.Empty(setup.Results);
            Assert.Equal(TestStatus.None, setup.Status);
        }

        [Fact]
        public void TestStartsOnlyAfterTheDistanceFromTheStartCondition()
        {
            Collection<Sample> samples = RunUpHoldAndDown();
            var setup = new TestSetup(SpeedCrosses(50), SpeedCrosses(30), null, null, null, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false)
            {
                DistanceFromStartConditionToStartOfTest = 10
            };
            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            TestResult result = Assert.Single(setup.Results);
            Assert.Equal(36.67, (double)result.DistanceTravelled, 2);
            Assert.True((double)result.StartTime > StartTime + 0.45);
        }

        [Fact]
        public void BrakingRunMeasuresTheMeanFullyDevelopedDeceleration()
        {
            // 100 km/h down by 1 km/h every 0.1 s: a steady 10 km/h/s, 2.78 m/s².
            var samples = new Collection<Sample>();
            for (int i = 0; i <= 100; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 100 - i));
            }

            var setup = new TestSetup(SpeedCrosses(99.5), SpeedCrosses(0.5), null, null, null, null, null, false, new Collection<MelmevoChannel>(), new Mfdd(MfddStartEndType.SpeedKmh, 80, 10), null, null, true, false);
            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            TestResult result = Assert.Single(setup.Results);
            Assert.Equal(MfddStatus.Calculated, result.Mfdd.Status);
            Assert.Equal(10 / 3.6, result.Mfdd.Result.Value, 6);
        }

        [Fact]
        public void AccelerationStaysNoneWhenTheOlderSampleHasNoSpeed()
        {
            // At 10 Hz sample 20 looks back to samples 18 and 10; sample 10 has no channels.
            var samples = new Collection<Sample>();
            for (int i = 0; i <= 20; i++)
            {
                samples.Add(i == 10 ? new Sample(new StandardChannels(), new CalculatedChannels(), new CanChannels()) : MakeSample(StartTime + (0.1 * i), 20 + i));
            }

            var state = new AccelerationState();
            typeof(AccelerationState).GetMethod("CheckAcceleration", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(double), typeof(double), typeof(Collection<Sample>), typeof(double), typeof(int), typeof(TestStatus) }, null)
                .Invoke(state, new object[] { 40.0, 39.0, samples, 10.0, 20, TestStatus.None });

            Assert.Equal(AccelerationType.None, typeof(AccelerationState).GetProperty("AccelerationType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(state));
        }

        [Fact]
        public void RepeatedSampleTimesAreOverSamples()
        {
            var samples = new Collection<Sample> { MakeSample(10.0, 1), MakeSample(10.1, 2), MakeSample(10.1, 2), MakeSample(10.1, 2) };

            Assert.True(TestSetup.CheckForOverSamples(VBoxType.VBox3i, samples, 3, out int first));
            Assert.Equal(1, first);
            Assert.False(TestSetup.CheckForOverSamples(VBoxType.VBox3i, samples, 1, out _));
        }

        [Fact]
        public void DistanceStepOverMidnightCountsTheNextDay()
        {
            // 36 km/h is 10 m/s; 86399.5 s to 0.5 s is one second.
            Assert.Equal(110.0, TestSetup.GetDistance(100, 36, 36, 0.5, 86399.5), 6);
        }
    }
}
