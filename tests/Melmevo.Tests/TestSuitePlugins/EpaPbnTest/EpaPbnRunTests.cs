using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.EpaPbnTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.EpaPbnTest
{
    /// <summary>
    /// A passing-car run: the plug-in's service makes the test setup from EpaPbnTestCondition (a
    /// trigger channel, the start line 30 m on less the front offset, the end where the engine
    /// reaches the exit speed the session data works out from the engine's capacity and rated
    /// speed). The run result's columns are read from the session, whose information holds WPF
    /// types, so the run is checked as the test setup found it.
    /// </summary>
    public class EpaPbnRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double trigger, double rpm)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("Trigger", trigger));
            can.Channels.Add(new MelmevoChannel("Rpm", rpm));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void RunEndsWhereTheEngineReachesTheExitSpeedOfItsCapacity()
        {
            var plugin = VboRun.NewTest(new EpaPbnTestViewModel());
            var settings = VboRun.Settings<EpaPbnTestSettings>(plugin);
            settings.StartOn = new ChannelOrGate(new ChannelInfo(new MelmevoChannel("Trigger", 0)));
            settings.StartOnValue = 0.5;
            settings.RpmChannel = new ChannelInfo(new MelmevoChannel("Rpm", 0));
            var sessionData = new EpaPbnTestSessionData { EngineCapacity = "400", RatedEngineRpm = 6000, FrontOffset = 1 };
            var setup = (TestSetup)Assert.Single(((ITestService)plugin.GetService()).AllTestSetups(plugin, null, sessionData, new List<TestConditionBase>()));

            // 10 Hz at 36 km/h (10 m/s, 1 m a sample); the trigger steps up at 1.0 s, passing 0.5
            // at 0.95 s; the engine turns 3000 rpm rising by 40 rpm a sample.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 100; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 36, i >= 10 ? 1 : 0, 3000 + (40 * i)));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            // Exit speed for 400 cc and 6000 rpm: (1.09 - 0.0008 x 400) x 6000 = 4620 rpm, passed
            // at 4.05 s (3000 + 40 x 40.5). The start line is 30 - 1 = 29 m after the trigger, at
            // 3.85 s; so the run is 0.2 s and 2 m long.
            Assert.Equal(4620, sessionData.ExitRpm.Value, 6);
            TestResult run = Assert.Single(setup.Results);
            Assert.Equal(StartTime + 3.85, (double)run.StartTime, 3);
            Assert.Equal(StartTime + 4.05, (double)run.EndTime, 3);
            Assert.Equal(2.0, (double)run.DistanceTravelled, 3);
        }

        [Fact]
        public void CapacityTypedInLitresLeavesNoExitSpeedAsAnEmptyField()
        {
            var sessionData = new EpaPbnTestSessionData { RatedEngineRpm = 6000 };

            // The field is read as cubic centimetres; "1.6 l" is no number of them.
            sessionData.EngineCapacity = "1.6 l";

            Assert.Equal(0.0, sessionData.ExitRpm.Value, 6);
        }
    }
}
