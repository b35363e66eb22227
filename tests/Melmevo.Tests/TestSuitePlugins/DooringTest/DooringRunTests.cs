using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.DooringTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.DooringTest
{
    /// <summary>
    /// A dooring run as a user sets one up: a new Dooring test (its settings made by the plug-in
    /// base), the channels of the file (with their units) picked for the time to collision, the
    /// target and the visual warning, the run found by the test setups of the plug-in's own service
    /// on the time to collision of the target passing the door (from the start offset, 4 s, to the
    /// end offset, -0.4 s, both falling), with the visual warning's marker on the run. Then the
    /// rules by which the run result, in its plug-in's grid area, passes or fails a retention run.
    /// The result's own values are read from the session's records through its grid area, whose
    /// session info needs the WPF application, so they are given here as OnResultRecieved would
    /// set them.
    /// </summary>
    public class DooringRunTests
    {
        private const double StartTime = 36000.0;

        private static ChannelInfo Logged(string name, string units) => new ChannelInfo(new MelmevoChannel(name, 0, units));

        private static Sample MakeSample(double time, double timeToCollision, double visual)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", 0, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("TTC", timeToCollision, "s"));
            can.Channels.Add(new MelmevoChannel("TargetSpeed", 15, "km/h"));
            can.Channels.Add(new MelmevoChannel("LongRange", timeToCollision * 15 / 3.6, "m"));
            can.Channels.Add(new MelmevoChannel("Visual", visual, "on"));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        private static DooringTestViewModel NewTest()
        {
            var plugin = VboRun.NewTest(new DooringTestViewModel());
            var settings = VboRun.Settings<DooringSettings>(plugin);
            settings.TimeToCollisionChannel = Logged("TTC", "s");
            settings.TargetSpeedChannel = Logged("TargetSpeed", "km/h");
            settings.TargetLongitudinalRangeChannel = Logged("LongRange", "m");
            return plugin;
        }

        [Fact]
        public void RunLastsFromTheStartOffsetToTheEndOffsetOfTheTimeToCollisionWithItsVisualWarning()
        {
            var plugin = NewTest();
            var settings = VboRun.Settings<DooringSettings>(plugin);
            settings.VisualWarningChannel = Logged("Visual", "on");
            settings.VisualWarningChannelLowerBound = 0.5;

            // 10 Hz, the time to collision falling from 6 s by 0.1 s a sample (the target comes on
            // at a steady speed): 4 s at 2.0 s, -0.4 s at 6.4 s; the visual warning on at 4.0 s.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 80; i++)
            {
                samples.Add(MakeSample(StartTime + (i / 10.0), (60 - i) / 10.0, i >= 40 ? 1 : 0));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));
            VboRun.Feed(new[] { setup }, samples);

            var run = Assert.Single(setup.Results);
            Assert.Equal(StartTime + 2.0, (double)run.StartTime, 3);
            Assert.Equal(4.4, (double)run.TestTime, 3);

            // The warning's marker: half way from 3.9 s (off) to 4.0 s (on).
            var warning = Assert.Single(run.LineResults, c => c.Description.Contains("Condition_VisualWarning"));
            Assert.Equal(StartTime + 3.95, (double)warning.UtcTime, 3);
        }

        // A retention run (the handle closed throughout) whose alerts and target pass every limit:
        // operate range -8 m, audio, haptic and visual alerts 1.7 s before collision, the visual
        // alert flashed, the target 0.14 m off its line at 14 to 16 km/h (15 +/- 1 km/h).
        private static DooringTestResult RetentionRun(DooringTestViewModel plugin) => new DooringTestResult
        {
            Parent = new ResultGridAreaViewModel<DooringTestResult, DooringLineResult>(plugin, null),
            Category = "Category_Retention",
            ToperateRange = (DistanceMetres)(-8.0),
            AudioTime = (TimeAlwaysInSeconds)1.7,
            HapticTime = (TimeAlwaysInSeconds)1.7,
            VisualAlert = (TimeAlwaysInSeconds)1.7,
            VisualFlashed = "Yes",
            LateralDeviation = (DistanceMetres)0.14,
            MinimumSpeed = (SpeedKilometresPerHour)14.0,
            MaximumSpeed = (SpeedKilometresPerHour)16.0,
        };

        [Fact]
        public void RetentionRunFailsOnALateAlertAnOperateRangeOutOfBoundsOrTheTargetAtItsLateralTolerance()
        {
            var plugin = NewTest();
            var passing = RetentionRun(plugin);
            var lateAudio = RetentionRun(plugin);
            lateAudio.AudioTime = (TimeAlwaysInSeconds)1.69;
            var operateTooFar = RetentionRun(plugin);
            operateTooFar.ToperateRange = (DistanceMetres)(-8.6);
            var targetAtTolerance = RetentionRun(plugin);
            targetAtTolerance.LateralDeviation = (DistanceMetres)0.15;

            foreach (var run in new[] { passing, lateAudio, operateTooFar, targetAtTolerance })
            {
                run.ValidateResult();
            }

            // The limits hold at their ends (1.7 s, 15 - 1 and 15 + 1 km/h pass); the lateral
            // deviation fails at the tolerance itself.
            Assert.Equal("Pass", passing.PassOrFail);
            Assert.Equal("Fail", lateAudio.PassOrFail);
            Assert.Equal("Fail", operateTooFar.PassOrFail);
            Assert.Equal("Fail", targetAtTolerance.PassOrFail);
        }
    }
}
