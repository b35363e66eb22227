using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.R51Test;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.R51Test
{
    /// <summary>
    /// A full throttle pass-by run as a user sets one up: a new R51 test (its settings made by the
    /// plug-in base), the start on the speed crossing 50 km/h, the start line offset, microphone
    /// and noise limit set, the vehicle's offsets entered in the session's data; the run found by
    /// the test setup the plug-in's own service makes from R51Condition (the end 20 m plus the
    /// reference length on, the microphone line PP' 10 m on). The run's values are taken as
    /// R51TestResult's OnResultRecieved takes them, from the settings and the session's data (its
    /// grid area's session info needs the WPF application).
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
            var plugin = VboRun.NewTest(new R51TestViewModel());
            var settings = VboRun.Settings<R51Settings>(plugin);
            settings.StartOn = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed)));
            settings.StartOnVal = 50;
            settings.StartLineOffset = 1; // the front, 1 m ahead of the antenna, at AA' as the speed crosses 50 km/h
            settings.MicrophoneChannel1 = new ChannelInfo(new MelmevoChannel("Mic1", 0));
            settings.WotMaxNoise = 72;
            settings.SteadySpeedMaxNoise = 72;
            var sessionData = new R51SessionData { FrontOffset = 1, RearOffset = 3 }; // reference length 4 m
            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin, sessionData));

            // 10 Hz, 40 km/h rising at 2 m/s2 (0.72 km/h a sample); the microphone reads 70 dB
            // with one peak of 74 dB at 2.0 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 50; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 40 + (0.72 * i), i == 20 ? 74 : 70));
            }

            VboRun.Feed(new[] { setup }, samples);

            var run = new R51RunValues();
            run.TakeRunValues(Assert.Single(setup.Results), settings.MicrophoneChannel1.ChannelName, null, null, null, null, sessionData.ReferenceLength, settings.WotMaxNoise, settings.SteadySpeedMaxNoise, false);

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
