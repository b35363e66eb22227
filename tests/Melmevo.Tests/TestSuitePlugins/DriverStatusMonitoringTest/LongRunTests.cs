using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.DriverStatusMonitoringTest
{
    /// <summary>
    /// Long attention runs found by the test setup the plug-in's service makes from LongCondition:
    /// a run starts on a tGaze time event, or on the trigger while the trigger timeout channel is
    /// up, and ends on the visual warning. The service writes the trigger timeout channel into
    /// each record of a session (SetTriggerTimeoutChannel); a session needs the WPF application,
    /// so the channel is set here as that rule gives it, and the tGaze time is handed to the
    /// start's time event condition as the session hands it its events.
    /// </summary>
    public class LongRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double trigger, double triggerTimeout, double visual)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", 0, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("Trigger", trigger));
            can.Channels.Add(new MelmevoChannel(LongViewModel.TRIGGER_TIMEOUT_CHANNEL_NAME, triggerTimeout));
            can.Channels.Add(new MelmevoChannel("Visual", visual));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        private static IEnumerable<IEvaluatesToBoolean> AllConditions(Condition condition) =>
            condition.TestConditions.SelectMany(c => c is Condition inner ? AllConditions(inner) : new[] { c });

        [Fact]
        public void RunsStartOnTheGazeEventAndOnTheTriggerOnlyWhileItsTimeoutRuns()
        {
            var greaterThan = new KeyValuePair<ChannelTriggerConditions, string>(ChannelTriggerConditions.GreaterThan, string.Empty);
            var plugin = VboRun.NewTest(new LongViewModel());
            var settings = VboRun.Settings<LongSettings>(plugin); // trigger timeout 2 s
            settings.TriggerChannel = new ChannelInfo(new MelmevoChannel("Trigger", 0));
            settings.TriggerStartValue = 0.5;
            settings.SelectedTriggerCondition = greaterThan;
            settings.VisualWarningChannel = new ChannelInfo(new MelmevoChannel("Visual", 0));
            settings.VisualWarningTriggerValue = 0.5;
            settings.SelectedVisualCondition = greaterThan;
            var setup = (TestSetup)Assert.Single(((ITestService)plugin.GetService()).AllTestSetups(plugin, null, new LongSessionData(), new List<TestConditionBase>()));
            AllConditions(setup.StartCondition).OfType<TimeEventTypeCondition>().Single(c => c.TimeEventTypeId == "tGazeKey").AddTimeEventTime(StartTime + 1.05);

            // 10 Hz: the trigger is up at 1.5-1.7 s, 3.0-3.1 s and 6.0-6.1 s, the visual warning at
            // 2.0-2.2 s and 5.0-5.2 s. While a run is on, the trigger sets the timeout 2 s past
            // it: 3.7 s, then 5.1 s; the channel is up from 1.5 s to the first sample past it.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 70; i++)
            {
                bool trigger = (i >= 15 && i <= 17) || (i >= 30 && i <= 31) || (i >= 60 && i <= 61);
                bool visual = (i >= 20 && i <= 22) || (i >= 50 && i <= 52);
                samples.Add(MakeSample(StartTime + (0.1 * i), trigger ? 1 : 0, i >= 15 && i <= 51 ? 1 : 0, visual ? 1 : 0));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            // "Greater than" is met at the first sample over the value: the gaze at 1.05 s to the
            // warning at 2.0 s; the trigger at 3.0 s, its timeout up, to the warning at 5.0 s. At
            // 6.0 s the timeout is over.
            Assert.Equal(2, setup.Results.Count);
            Assert.Equal(StartTime + 1.05, (double)setup.Results[0].StartTime, 3);
            Assert.Equal(0.95, (double)setup.Results[0].TestTime, 3);
            Assert.Equal(StartTime + 3.0, (double)setup.Results[1].StartTime, 3);
            Assert.Equal(2.0, (double)setup.Results[1].TestTime, 3);
        }
    }
}
