using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.R51Test;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.R51Test
{
    /// <summary>
    /// A full throttle pass-by run found by the conditions R51Condition builds (a start channel
    /// crossing, the end 20 m plus the reference length on, the microphone line PP' 10 m on); the
    /// run result takes its values from the test setup's result as its OnResultRecieved does
    /// (R51Settings, R51SessionData and the view model hold WPF types, so the conditions, channel
    /// names and reference length are given here as they would give them).
    /// </summary>
    public class R51RunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double mic)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("Mic1", mic));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void FullThrottleRunGivesTheAccelerationFromAAToBBAndTheLoudestLevel()
        {
            const double ReferenceLength = 4; // front engine: front offset 1 m + rear offset 3 m
            var start = new AndCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThan, 2, true),
                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, 50, true),
            });
            var end = new OrCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), TriggerCondition.ValueGreaterThanAndIncreasing, 20 + ReferenceLength, true),
            });
            var microphoneLine = new OrCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), 10, false, true) { SourceDescription = "LineAtMicrophone" },
            });
            var setup = new TestSetup(start, end, null, microphoneLine, null, null, null, false, new Collection<MelmevoChannel> { new MelmevoChannel("Mic1", 0) }, null, null, true, false);

            // 10 Hz, 40 km/h rising at 2 m/s2 (0.72 km/h a sample); the microphone reads 70 dB
            // with one peak of 74 dB at 2.0 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 50; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 40 + (0.72 * i), i == 20 ? 74 : 70));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            var run = new R51RunValues();
            run.TakeRunValues(Assert.Single(setup.Results), "Mic1", null, null, null, null, ReferenceLength, 72, 72, false);

            // vAA' = 50 km/h = 13.889 m/s; over 24 m at 2 m/s2, vBB'^2 = 192.90 + 96 = 288.90, so
            // vBB' = 17.00 m/s = 61.19 km/h, and (288.90 - 192.90) / (2 x 24) = 2.00 m/s2 = 0.2039 g;
            // at PP' (10 m) vPP'^2 = 232.90, 15.26 m/s = 54.94 km/h, and (288.90 - 232.90) / (2 x 14)
            // = 2.00 m/s2 again. Starting at 50 km/h but gaining 11 km/h it is no steady speed run
            // and, with none before it, a WOT run; 74 dB is over the 72 dB limit.
            Assert.Equal(50.0, run.velocityAtStart.Value, 2);
            Assert.Equal(54.94, run.velocityAtLine.Value, 1);
            Assert.Equal(61.19, run.velocityAtEnd.Value, 1);
            Assert.Equal(0.2039, run.acceleration.Value, 3);
            Assert.Equal(0.2039, run.accelerationPpBb.Value, 3);
            Assert.Equal("WOT", run.category);
            Assert.Equal(74.0, (double)run.Mic1Max.Value, 6);
            Assert.Equal("Fail", run.noise);
        }
    }
}
