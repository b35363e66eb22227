using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R117Test;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.R117Test
{
    /// <summary>
    /// A coast-by run: the plug-in's service makes the test setup from R117Condition (a trigger
    /// channel, the start line 30 m on less the front offset, the end 20 m plus the vehicle's
    /// length on), the setup runs on made samples and the run result takes its speeds and
    /// verdict as the grid area hands it the result. The session's information holds WPF types,
    /// so the grid area here gives the session data itself.
    /// </summary>
    public class R117RunTests
    {
        private const double StartTime = 36000.0;

        private sealed class Grid : ResultGridAreaViewModel<R117TestResult, R117LineResult>
        {
            private readonly SessionDataBase data;

            public Grid(R117TestViewModel plugin, SessionDataBase data) : base(plugin, null) => this.data = data;

            public override SessionDataBase SessionData => data;
        }

        private static Sample MakeSample(double time, double speedKmh, double trigger, double microphone, bool headingChange)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("Trigger", trigger));
            can.Channels.Add(new MelmevoChannel(string.Empty, 1, VBoxChannel2.WindSpeed));
            can.Channels.Add(new MelmevoChannel("Mic1", microphone, "dB"));
            if (headingChange)
            {
                // The service's flag of a run whose direction is not yet known (or turned back): 0.
                can.Channels.Add(new MelmevoChannel("HeadingChange", 0));
            }
            return new Sample(standard, new CalculatedChannels(), can);
        }

        private static R117TestResult Run(double speedKmh, bool microphone = false, bool headingChange = false)
        {
            var plugin = VboRun.NewTest(new R117TestViewModel());
            var settings = VboRun.Settings<R117Settings>(plugin);
            settings.StartOn = new ChannelOrGate(new ChannelInfo(new MelmevoChannel("Trigger", 0)));
            if (microphone)
            {
                settings.MicrophoneChannel1 = new ChannelInfo(new MelmevoChannel("Mic1", 0, "dB"));
            }
            var sessionData = new R117SessionData { FrontOffset = 1, RearOffset = 3 };
            var setup = (TestSetup)Assert.Single(((ITestService)plugin.GetService()).AllTestSetups(plugin, null, sessionData, new List<TestConditionBase>()));

            // 10 Hz at a steady speed; the trigger steps up at 1.0 s; the microphone peaks at 3.0 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 60; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), speedKmh, i >= 10 ? 1 : 0, i == 30 ? 78.5 : 60, headingChange));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            var run = new R117TestResult { Parent = new Grid(plugin, sessionData) };
            run.GotResult(setup, Assert.Single(setup.Results), new List<GridColumnInfo>());
            run.ValidateResult();
            return run;
        }

        [Fact]
        public void CoastByAt80KmhRunsFromTheStartLineOverTheVehiclesLengthAndPasses()
        {
            var run = Run(80);

            // 80 km/h = 22.22 m/s. The trigger at 1.0 s; the start line 30 - 1 = 29 m on, at
            // 1.0 + 29 / 22.22 = 2.305 s; the end 20 + 1 + 3 = 24 m further, 1.08 s later.
            Assert.Equal(StartTime + 2.305, (double)run.StartTime, 3);
            Assert.Equal(1.08, (double)run.TestTime.Value, 3);
            TestRunResultBase row = run;
            Assert.Equal(80.0, (double)(SpeedKilometresPerHour)row.GetLateBindingPropertyValue("Column_SpeedAtStart"), 6);
            Assert.Equal(80.0, (double)(SpeedKilometresPerHour)row.GetLateBindingPropertyValue("Column_SpeedAtEnd"), 6);
            Assert.True(run.IsValid);
        }

        [Fact]
        public void CoastByWithTheServicesHeadingChangeFlagAt0RunsToItsEndWithoutAReset()
        {
            // The service writes HeadingChange on each record: 0 on a straight pass (no second heading yet).
            var run = Run(80, headingChange: true);

            Assert.Equal(StartTime + 2.305, (double)run.StartTime, 3);
            Assert.Equal(1.08, (double)run.TestTime.Value, 3);
        }

        [Fact]
        public void MicrophoneChannelOfTheSettingsGivesTheRunsMaximumSoundLevel()
        {
            // The microphone named in the settings reaches the run's channels: its peak of
            // 78.5 dB at 3.0 s lies between the start line (2.305 s) and the end (3.385 s).
            TestRunResultBase row = Run(80, true);

            Assert.Equal(78.5, (double)(SoundDb)row.GetLateBindingPropertyValue("Column_Microphone1Maximum"), 6);
        }

        [Fact]
        public void SpeedOutsideTheTyreClassesBandFailsTheRun()
        {
            // C1 tyres (the session's default class) are tested from 70 to 90 km/h.
            var run = Run(95);

            Assert.False(run.IsValid);
            Assert.Contains("Column_SpeedAtStart", run.FailedColumns);
            Assert.Contains("Column_SpeedAtEnd", run.FailedColumns);
        }
    }
}
