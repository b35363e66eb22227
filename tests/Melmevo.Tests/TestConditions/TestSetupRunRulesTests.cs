using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Xunit;

namespace Melmevo.Tests.TestConditions
{
    /// <summary>The run rules the test plug-ins set on a test setup besides its start and end: soft reset, validation at the run's ends, delayed conditions.</summary>
    public class TestSetupRunRulesTests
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

        private static OrCondition SpeedCrosses(double kmh) => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, kmh)
        });

        private static OrCondition SpeedAbove(double kmh) => new OrCondition(new Collection<IEvaluatesToBoolean>
        {
            new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, kmh)
        });

        // 10 Hz: up from 5 km/h by 10 a sample to 95, ten samples at 95, then down by 10 a sample.
        private static void Run(TestSetup setup)
        {
            var samples = new Collection<Sample>();
            for (int i = 0; i < 30; i++)
            {
                double speed = i < 10 ? 5 + (10 * i) : i < 20 ? 95 : 95 - (10 * (i - 19));
                samples.Add(MakeSample(StartTime + (0.1 * i), speed));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }
        }

        private static TestSetup Setup(Condition start, Condition end) => new TestSetup(start, end, null, null, null, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);

        [Fact]
        public void SoftResetDropsTheRunWithoutAResult()
        {
            var setup = Setup(SpeedCrosses(50), SpeedCrosses(30));
            setup.SoftResetCondition = SpeedCrosses(90);

            Run(setup);

            // The run begun on the way up is dropped at 90 km/h; the next one starts on the way down.
            TestResult result = Assert.Single(setup.Results);
            Assert.False(result.TestWasReset);
            Assert.Equal(StartTime + 2.35, (double)result.StartTime, 6);
        }

        [Fact]
        public void EndValidationConditionMetAtTheEndFailsTheRun()
        {
            var setup = Setup(SpeedCrosses(50), SpeedCrosses(30));
            setup.TestEndValidationCondition = SpeedCrosses(30);

            Run(setup);

            TestResult result = Assert.Single(setup.Results);
            Assert.Equal(TestStatus.ValidationFailed, result.Status & TestStatus.ValidationFailed);
            Assert.Single(result.ValidationErrors);
        }

        [Fact]
        public void ConditionWithADelayIsRaisedOnlyAfterItHeldThatLong()
        {
            // Above 90 km/h from 0.9 s to 2.0 s; with 0.5 s of delay the start is raised at 1.4 s.
            var start = SpeedAbove(90);
            start.DelayBeforeRaisingCondition = 0.5;
            var setup = Setup(start, SpeedCrosses(30));

            Run(setup);

            TestResult result = Assert.Single(setup.Results);
            Assert.True((double)result.StartTime >= StartTime + 1.4 - 1e-6);
        }
    }
}
