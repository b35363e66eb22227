using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R41Test;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.R41Test
{
    /// <summary>
    /// A pass-by run found by the test setup the plug-in's service makes from R41Condition (a
    /// trigger channel while moving, the start line 30 m on less the front offset, the microphone
    /// line 10 m on, the end 20 m plus the vehicle's length on). The run result sets the grid's
    /// category on the application's dispatcher, which Mono lacks (and which the licence checks
    /// read), so the run is checked as the test setup found it.
    /// </summary>
    public class R41RunTests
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
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void RunAt50KmhGoesFromItsStartLinePastTheMicrophoneOverTheVehiclesLength()
        {
            var plugin = VboRun.NewTest(new R41TestViewModel());
            var settings = VboRun.Settings<R41Settings>(plugin);
            settings.StartOn = new ChannelOrGate(new ChannelInfo(new MelmevoChannel("Trigger", 0)));
            settings.StartOnVal = 0.5;
            var sessionData = new R41SessionData { FrontOffset = 1, RearOffset = 3 };
            var setup = (TestSetup)Assert.Single(((ITestService)plugin.GetService()).AllTestSetups(plugin, null, sessionData, new List<TestConditionBase>()));

            // 10 Hz at 50 km/h (13.89 m/s); the trigger steps up at 1.0 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 80; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 50, i >= 10 ? 1 : 0));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            // From the start line (30 - 1 = 29 m after the start) the microphone line is 10 m on,
            // 0.72 s later; the end 20 + 1 + 3 = 24 m on, 1.728 s after the start line.
            TestResult run = Assert.Single(setup.Results);
            Assert.Equal(1.728, (double)run.TestTime, 3);
            LineResult microphone = Assert.Single(run.LineResults, r => r.Description.EndsWith("LineAtMicrophone"));
            Assert.Equal(0.72, (double)microphone.TestTime, 3);
            Assert.Equal(50.0, (double)microphone.SpeedKmh, 6);
        }
    }
}
