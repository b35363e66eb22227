using System;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.R139Test.CategoryA;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.R139Test
{
    /// <summary>
    /// A brake assist stop as a user sets one up: a new Category A test (its settings made by the
    /// plug-in base), its pedal force channel chosen, found by the test setups of the plug-in's own
    /// service from R139TestCondition (over
    /// the minimum trigger speed with the pedal force at its start value, until under the end
    /// speed); the run result takes its time, distance and start speed from the test setup's
    /// result. The run's category and aABS read the session's records through its grid area,
    /// whose session info needs the WPF application, so they are not reached here. The pedal force
    /// channel is marked as a CAN channel, as a logged force channel is.
    /// </summary>
    public class R139RunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double force)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("PedalForce", force, VBoxChannel.CANChannel, "N"));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        /// <summary>Feeds a stop from the speed given, the pedal pressed from 0.5 s, and reads its run.</summary>
        private static R139CategoryATestResult Stop(double fromKmh, double firstForce, int sampleCount)
        {
            var plugin = VboRun.NewTest(new R139CategoryATestViewModel());
            VboRun.Settings<R139CategoryASettings>(plugin).StartOn = new ChannelInfo(new MelmevoChannel("PedalForce", 0, VBoxChannel.CANChannel, "N"));
            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));

            var samples = new Collection<Sample>();
            for (int i = 0; i < sampleCount; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), Math.Max(0, fromKmh - (2.88 * Math.Max(0, i - 5))), i < 5 ? 0 : Math.Min(500, firstForce + (100 * (i - 5)))));
            }

            VboRun.Feed(new[] { setup }, samples);

            var run = new R139CategoryATestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));
            return run;
        }

        [Fact]
        public void StopFromThePedalApplicationToTheEndSpeedGivesItsTimeDistanceAndStartSpeed()
        {
            // Defaults: over 100 km/h, pedal force from 20 N, until under 15 km/h.
            // 10 Hz at 101 km/h; from 0.5 s the pedal force is 20 N rising 100 N a sample and the car
            // slows at 8 m/s2 (2.88 km/h a sample), under 100 km/h from the next sample (the start
            // is also the reset: a fresh press over 100 km/h resets the run).
            var run = Stop(101, 20, 50);

            // 101 km/h = 28.056 m/s at 8 m/s2: 17.48 km/h at 3.4 s, 14.6 km/h at 3.5 s, the first
            // sample under 15 km/h, so 3.0 s over 28.056 x 3 - 8 x 3^2 / 2 = 48.17 m.
            Assert.Equal(101.0, (double)run.StartSpeed.Value, 2);
            Assert.Equal(3.0, (double)run.Time.Value, 3);
            Assert.Equal(48.17, (double)run.Distance.Value, 2);
        }

        [Fact]
        public void StopFromWellOverTheTriggerSpeedIsNotResetWhileThePedalIsHeld()
        {
            // As above from 120 km/h, the pedal pressed to 25 N: it is held over 20 N while the car stays over 100 km/h for 0.6 s more.
            var run = Stop(120, 25, 60);

            // The press passes 20 N at 0.48 s; 120 - 2.88 x 37 = 13.44 km/h at 4.2 s, the first sample
            // under 15 km/h: 3.72 s from the press.
            Assert.Equal(120.0, (double)run.StartSpeed.Value, 2);
            Assert.Equal(3.72, (double)run.Time.Value, 3);
        }
    }
}
