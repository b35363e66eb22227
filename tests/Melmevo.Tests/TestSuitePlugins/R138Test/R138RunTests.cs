using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R138Test;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.R138Test
{
    /// <summary>
    /// A forwards pass-by run found by the test setups the plug-in's service makes from its
    /// forwards and backwards conditions (a trigger channel, the start line 30 m on less the
    /// leading offset, the end 20 m plus the trailing offset on, each for its direction of
    /// motion, the channel the service computes from the headings and sets here as it would for
    /// a car going forwards); then the run result's rule on speeds and sound levels. The run
    /// result's own columns are read from the session, whose information holds WPF types.
    /// </summary>
    public class R138RunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double trigger)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("Trigger", trigger));
            can.Channels.Add(new MelmevoChannel(R138TestViewModel.DirectionOfMotionChannelName, (double)R138Helpers.TravelDirection.Forwards));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void ForwardsRunAt20KmhIsFoundByTheForwardsSetupFromItsStartLine()
        {
            var plugin = VboRun.NewTest(new R138TestViewModel());
            var settings = VboRun.Settings<R138Settings>(plugin);
            settings.StartOn = new ChannelOrGate(new ChannelInfo(new MelmevoChannel("Trigger", 0)));
            settings.StartOnVal = 0.5;
            var sessionData = new R138SessionData { FrontOffset = 1, RearOffset = 3 };
            var conditions = new List<TestConditionBase>();
            var setups = ((ITestService)plugin.GetService()).AllTestSetups(plugin, null, sessionData, conditions).Cast<TestSetup>().ToList();

            // 10 Hz at 20 km/h (5.556 m/s); the trigger steps up at 1.0 s, passing 0.5 at 0.95 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 150; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 20, i >= 10 ? 1 : 0));
            }

            foreach (var setup in setups)
            {
                for (int i = 0; i < samples.Count; i++)
                {
                    setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
                }
            }

            // Forwards the front leads: the start line is 30 - 1 = 29 m after the trigger, at
            // 0.95 + 29 / 5.556 = 6.17 s; the end 20 + 3 = 23 m further, 4.14 s later. The
            // backwards setup finds nothing.
            int forwards = conditions.FindIndex(c => c is R138ForwardsCondition);
            TestResult run = Assert.Single(setups[forwards].Results);
            Assert.Empty(setups[1 - forwards].Results);
            Assert.Equal(StartTime + 6.17, (double)run.StartTime, 3);
            Assert.Equal(4.14, (double)run.TestTime, 3);
        }

        [Fact]
        public void SpeedMustBeInTheBandOfTheDirectionAndEachLevelBetweenItsMinimumAndTheMaximum()
        {
            var settings = new R138Settings(); // minimum 50 dB at 10 km/h, 56 at 20, 47 reversing; maximum 75
            var run = new R138TestResult();

            run.SpeedSoundValid(settings, 20.5, new List<double> { 55, 60, double.NaN, double.NaN }, out bool valid, out List<int> invalid, R138Helpers.TravelDirection.Forwards);
            Assert.True(valid);
            Assert.Equal(new[] { 0 }, invalid);
            Assert.Equal("Lcrs,20", run.Category);

            run.SpeedSoundValid(settings, 15, new List<double> { 60, 76, double.NaN, double.NaN }, out valid, out invalid, R138Helpers.TravelDirection.Forwards);
            Assert.False(valid);
            Assert.Equal(new[] { 1 }, invalid);

            run.SpeedSoundValid(settings, 6, new List<double> { 48, 46, double.NaN, double.NaN }, out valid, out invalid, R138Helpers.TravelDirection.Backwards);
            Assert.True(valid);
            Assert.Equal(new[] { 1 }, invalid);
            Assert.Equal("Lreverse", run.Category);
        }
    }
}
