using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.ADASGeneralTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.ADASGeneralTest
{
    /// <summary>
    /// An ADAS run between a rising and a falling trigger, the start also waiting for the minimum
    /// speed, with the conditions made as ADASGeneralTestCondition makes them (its settings hold WPF
    /// types); the plug-in's run result takes its columns from the result as the grid's GotResult
    /// has it do.
    /// </summary>
    public class ADASGeneralRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double trigger)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            standard.Channels.Add(new MelmevoChannel("trigger", trigger, VBoxChannel.BrakeTrigger));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        [Fact]
        public void RunStartsOnlyOnceTheTriggerIsOnAndTheMinimumSpeedIsReached()
        {
            var trigger = new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger);
            var start = new AndCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(trigger, TriggerCondition.GreaterThanOrEqual, 1, true),
                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual, 30, true)
            });
            var end = new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(trigger, TriggerCondition.LessThanOrEqual, 0, true) });
            var setup = new TestSetup(start, end, null, null, null, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);

            // 10 Hz, 10 km/h rising by 2 km/h a sample; the trigger is on from sample 5 (20 km/h) to
            // sample 29 and off from sample 30.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 40; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 10 + (2 * i), i >= 5 && i < 30 ? 1 : 0));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            var run = new ADASTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // The trigger alone would start at sample 5; with 30 km/h also needed the run starts at
            // sample 10 and ends at sample 30: 2.0 s, ending at 70 km/h, 27.78 m at a mean 50 km/h.
            Assert.Equal(StartTime + 1.0, (double)setup.Results[0].StartTime, 2);
            Assert.Equal(2.0, (double)run.Time.Value, 2);
            Assert.Equal(70.0, (double)run.EndSpeed.Value, 2);
            Assert.Equal(27.78, (double)run.Distance.Value, 1);
        }
    }
}
