using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmevo.FileRoutines;
using Melmevo.VBoxFileProcessor;
using Xunit;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// Each plug-in run as the program runs it: a VBO file made here is loaded, the plug-in checks
    /// the file's details (CheckIncomingData, which sets its outgoing channels) and then works on the
    /// file's samples (DoWork); the output channel is read back from the samples it gives.
    /// </summary>
    public class PluginRunTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fpp-" + Guid.NewGuid().ToString("N"));

        public PluginRunTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        /// <summary>A VBO file with time and speed and the given extra (CAN) channels.</summary>
        private VBOFile Vbo(string name, string[] extraChannels, params string[] rows)
        {
            string path = Path.Combine(this.folder, name + ".vbo");
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\n" +
                string.Concat(extraChannels.Select(c => c + "\r\n")) + "\r\n" +
                "[column names]\r\nsats time lat long velocity heading " + string.Join(" ", extraChannels) + "\r\n\r\n[data]\r\n" + string.Join("\r\n", rows) + "\r\n");
            return new VBOFile(path, Melmevo.DataSource.VBoxChannel.None);
        }

        private static List<Sample> Run(VBoxFileProcessorPluginBase plugin, VBOFile input)
        {
            plugin.CheckIncomingData(input.Details, false);
            Assert.False(plugin.HasError, plugin.BaseLevelValidationMessage + plugin.Validate(string.Empty));
            return plugin.DoWork(input.Details, input.Samples, new AdditionalFileInformations()).ToList();
        }

        private static double Channel(Sample sample, string name) => sample.CanChannels.Channels.Single(c => c.Name == name).Value;

        [Fact]
        public void SaeStandard_LateralAccelerationBecomesPositiveLeft()
        {
            var input = this.Vbo("sae", new[] { "y_accel" }, "008 101530.00 +03119.09973 +00058.49637 036.000 090.00 0.25");

            var output = Run(new Melmevo.VBoxFileProcessor.SaeStandardPlugin.SaeStandardPluginViewModel(), input);

            Assert.Equal(-0.25, Channel(output.Single(), "y_accel"), 6);
        }

        [Fact]
        public void LocalTime_AddsTheTimeOfTheChosenZoneAsHhmmss()
        {
            var plugin = new Melmevo.VBoxFileProcessor.LocalTimePlugin.LocalTimeViewModel();
            plugin.SelectedTimeZone = TimeZoneInfo.CreateCustomTimeZone("UTC+2", TimeSpan.FromHours(2), "UTC+2", "UTC+2");
            var input = this.Vbo("local", new string[0], "008 101530.00 +03119.09973 +00058.49637 036.000 090.00");

            var output = Run(plugin, input);

            // 10:15:30 UTC is 12:15:30 two hours east.
            Assert.Equal(121530.0, Channel(output.Single(), "Local Time"), 3);
        }

        [Fact]
        public void LocalTime_TakesTheSummerTimeOfTheDayTheFileWasLogged()
        {
            var plugin = new Melmevo.VBoxFileProcessor.LocalTimePlugin.LocalTimeViewModel();
            // Central European time: UTC+1, and UTC+2 from the last Sunday of March to the last Sunday of October.
            var summer = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday));
            plugin.SelectedTimeZone = TimeZoneInfo.CreateCustomTimeZone("CET", TimeSpan.FromHours(1), "CET", "CET", "CEST", new[] { summer });
            this.Vbo("summer", new string[0], "008 101530.00 +03119.09973 +00058.49637 036.000 090.00");
            string path = Path.Combine(this.folder, "summer.vbo");
            File.WriteAllText(path, File.ReadAllText(path).Replace("13/12/2026", "13/07/2026"));

            var output = Run(plugin, new VBOFile(path, Melmevo.DataSource.VBoxChannel.None));

            // The file was logged on 13 July: 10:15:30 UTC is 12:15:30 in summer time.
            Assert.Equal(121530.0, Channel(output.Single(), "Local Time"), 3);
        }

        [Fact]
        public void SlipAngle_FrontLeftWheel_FromBodySlipYawRateAndWheelbase()
        {
            var plugin = new Melmevo.VBoxFileProcessor.SlipAnglePlugin.SlipAnglePluginViewModel();
            plugin.DistanceToFront = 1.5;
            // 72 km/h, body slip 5 degrees, yaw rate 0.2 rad/s (11.4592 deg/s).
            var input = this.Vbo("slip", new[] { "Slip_Angle", "Yaw_Rate" }, "008 101530.00 +03119.09973 +00058.49637 072.000 090.00 5.0 11.459156");

            var output = Run(plugin, input);

            // ux = 20 cos 5 = 19.9239, uy = 20 sin 5 - 0.2 * 1.5 = 1.4431: atan(1.4431 / 19.9239) = 4.1427 degrees.
            Assert.Equal(4.1427, Channel(output.Single(), "Slip_FL"), 3);
        }

        [Fact]
        public void SlipAngle_FileWithoutABodySlipChannel_IsReportedBeforeTheRun()
        {
            var plugin = new Melmevo.VBoxFileProcessor.SlipAnglePlugin.SlipAnglePluginViewModel();
            var input = this.Vbo("noslip", new[] { "Yaw_Rate" },
                "008 101530.00 +03119.09973 +00058.49637 072.000 090.00 11.459156",
                "008 101530.10 +03119.09975 +00058.49637 072.000 090.00 11.459156");

            plugin.CheckIncomingData(input.Details, false);

            // The yaw rate is found, the body slip channel is not: the plug-in must not be run.
            Assert.True(plugin.HasError);
        }

        [Fact]
        public void CalculatedChannels_ElapsedTimeListedFirst_DistanceStillAccumulates()
        {
            var plugin = new Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin.StandardCalculatedChannelPluginViewModel();
            // 36 km/h at 10 Hz: 1 m a sample.
            var input = this.Vbo("calc", new string[0],
                "008 101530.00 +03119.09973 +00058.49637 036.000 000.00",
                "008 101530.10 +03119.10027 +00058.49637 036.000 000.00",
                "008 101530.20 +03119.10081 +00058.49637 036.000 000.00");
            // A file without speed first drops distance; with speed back, it follows elapsed time in the list.
            input.Details.AvailableChannels &= ~Melmevo.DataSource.VBoxChannel.Speed;
            plugin.CheckIncomingData(input.Details, false);
            input.Details.AvailableChannels |= Melmevo.DataSource.VBoxChannel.Speed;
            plugin.CheckIncomingData(input.Details, false);
            plugin.CalculatedChannels.Single(c => c.Name == "Elapsed Time").Selected = true;
            plugin.CalculatedChannels.Single(c => c.Name == "Distance").Selected = true;

            var output = Run(plugin, input);

            Assert.Equal(2.0, Channel(output.Last(), "Distance"), 3);
        }

        [Fact]
        public void WindowSmooth_HeadingNearNorthAtTheEndOfTheFile_StaysNearNorth()
        {
            var plugin = new Melmevo.VBoxFileProcessor.WindowSmoothPlugin.WindowSmoothPluginViewModel { SmoothLevel = 1, Overwrite = true, TrueHeadingCalculationsAsBearing = true };
            var input = this.Vbo("north", new[] { "true_head" },
                "008 101530.00 +03119.09973 +00058.49637 036.000 000.00 359.0",
                "008 101530.10 +03119.10027 +00058.49637 036.000 000.00 1.0",
                "008 101530.20 +03119.10081 +00058.49637 036.000 000.00 359.0");
            plugin.CheckIncomingData(input.Details, false);
            plugin.SmoothChannel = plugin.AvailableAdditionalChannels.Single(c => c.Name == "true_head");

            var output = Run(plugin, input);

            // The last window is 1, 359, 359 (the last value repeated): a bearing mean of 359.667, not 239.667.
            Assert.Equal(359.667, Channel(output.Last(), "true_head"), 3);
        }

        [Fact]
        public void ChannelsFilter_LeavesOnlyTheTickedChannels()
        {
            var plugin = new Melmevo.VBoxFileProcessor.ChannelsFilterPlugin.ChannelsFilterPluginViewModel();
            var input = this.Vbo("filter", new[] { "pedal", "wheel" }, "008 101530.00 +03119.09973 +00058.49637 036.000 090.00 5.0 1.5");
            plugin.CheckIncomingData(input.Details, false);
            plugin.AvailableAdditionalChannels.Single(c => c.Name == "wheel").Selected = false;

            var output = Run(plugin, input);

            Assert.Equal("pedal=5", string.Join(" ", output.Single().CanChannels.Channels.Select(c => c.Name + "=" + c.Value)));
        }

        [Fact]
        public void TrueHeading_SecondAntennaDueSouth_GivesHeading180()
        {
            var second = this.Vbo("second", new string[0], "008 101530.00 +03119.09873 +00058.49637 036.000 090.00");
            var plugin = new Melmevo.VBoxFileProcessor.TrueHeadingPlugin.TrueHeadingPluginViewModel { SecondFile = second.FileName };
            var input = this.Vbo("first", new string[0], "008 101530.00 +03119.09973 +00058.49637 036.000 090.00");

            var output = Run(plugin, input);

            // North -1.85 m, east 0 from the first antenna to the second: bearing -90 from east, heading 90 - (-90).
            Assert.Equal(180.0, Channel(output.Single(), "True_Head"), 3);
        }

        [Fact]
        public void LaneDataGeneration_PassesTheRunThroughAndHandsTheMiddleOfLineToTheExport()
        {
            var plugin = new Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin.LaneDataGenerationPluginViewModel { AtStart = false, AtMiddle = true };
            var input = this.Vbo("lane", new[] { "height" }, "008 101530.00 +03119.09973 +00058.49637 036.000 090.00 120.5");

            var output = Run(plugin, input);

            Assert.Equal(120.5, output.Single().StandardChannels.Channels.Single(c => c.StandardChannel == Melmevo.DataSource.VBoxChannel.Height).Value, 3);
            Assert.Equal(Melmevo.Libraries.Adas.ReferencePosition.MiddleOfLine, plugin.VbcReferencePosition);
        }

        [Fact]
        public void CustomMathsChannel_WritesTheExpressionOfAnAdditionalChannel()
        {
            var plugin = new Melmevo.VBoxFileProcessor.CustomMathsChannelPlugin.CustomMathsChannelPluginViewModel();
            var input = this.Vbo("maths", new[] { "pressure" }, "008 101530.00 +03119.09973 +00058.49637 036.000 090.00 1.5");
            plugin.CheckIncomingData(input.Details, false);
            var pressure = new Melmevo.WPF.Controls.ExpressionElement("pressure", "pressure", string.Empty, Melmevo.WPF.Controls.ExpressionElementType.AdditionalChannel);
            plugin.ElementsUsed = new System.Collections.ObjectModel.ReadOnlyCollection<Melmevo.WPF.Controls.ExpressionElement>(new[] { pressure });
            plugin.Expression = pressure.InsertText + " * 2 + 1";

            var output = Run(plugin, input);

            Assert.Equal(4.0, Channel(output.Single(), plugin.OutputChannel.Name), 6);
        }

        [Fact]
        public void CustomMathsChannel_WithoutAnExpression_PassesEverySampleOn()
        {
            var plugin = new Melmevo.VBoxFileProcessor.CustomMathsChannelPlugin.CustomMathsChannelPluginViewModel();
            var input = this.Vbo("nomaths", new[] { "pressure" },
                "008 101530.00 +03119.09973 +00058.49637 036.000 090.00 1.5",
                "008 101530.10 +03119.10027 +00058.49637 036.000 090.00 2.5");

            var output = Run(plugin, input);

            Assert.Equal(new[] { 1.5, 2.5 }, output.Select(s => Channel(s, "pressure")));
        }

        [Fact]
        public void CustomMathsChannel_Integrating_GoesOnPastASampleWithoutStandardChannels()
        {
            var plugin = new Melmevo.VBoxFileProcessor.CustomMathsChannelPlugin.CustomMathsChannelPluginViewModel();
            var input = this.Vbo("gap", new string[0],
                "008 101530.00 +03119.09973 +00058.49637 036.000 090.00",
                "008 101530.10 +03119.10027 +00058.49637 036.000 090.00",
                "008 101530.20 +03119.10081 +00058.49637 036.000 090.00");
            plugin.CheckIncomingData(input.Details, false);
            plugin.ElementsUsed = new System.Collections.ObjectModel.ReadOnlyCollection<Melmevo.WPF.Controls.ExpressionElement>(new Melmevo.WPF.Controls.ExpressionElement[0]);
            plugin.Expression = "2";
            plugin.Integrate = true;
            var samples = input.Samples.ToList();
            samples[0].StandardChannels = null;

            var output = plugin.DoWork(input.Details, samples, new AdditionalFileInformations()).ToList();

            // The second sample has no previous time, so it adds nothing; the third adds 2 * 0.1 s.
            Assert.Equal(new[] { 0, 0, 0.2 }, output.Select(s => Math.Round(Channel(s, plugin.OutputChannel.Name), 6)));
        }

        [Fact]
        public void PluginFolder_NewerBasePlugin_IsFoundByTheProgramsCatalogue()
        {
            const string Plugin = "Melmevo.VBoxFileProcessor.SaeStandardPlugin.dll";
            string plugins = Path.Combine(this.folder, "Plugins");
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(PluginRunTests).Assembly.Location), Plugin), Path.Combine(plugins, Plugin));

            using (var catalogue = new PluginCatalogue(plugins))
            {
                var plugin = catalogue.ViewModels.Single();
                Assert.Equal("AAE SAE Standard", plugin.Metadata.ProductIdentifier + " " + plugin.Metadata.ProductName);
                Assert.Equal(Category.Validation, plugin.Value.Category);
            }
        }

        [Fact]
        public void VideoSync_TakesTheVideoOffsetOfTheVideoFileAtEachTime()
        {
            var plugin = new Melmevo.VBoxFileProcessor.VideoSyncPlugin.VideoSyncPluginViewModel();
            plugin.Files.Add(this.Vbo("video", new[] { "avifileindex", "avisynctime" },
                "008 101530.00 +03119.09973 +00058.49637 036.000 090.00 3 1000",
                "008 101531.00 +03119.09977 +00058.49637 036.000 090.00 3 2000"));
            var input = this.Vbo("run", new string[0],
                "008 101530.00 +03119.09973 +00058.49637 036.000 090.00",
                "008 101530.50 +03119.09975 +00058.49637 036.000 090.00");

            var output = Run(plugin, input);

            // 10:15:30.5 is half way between the video times 1000 and 2000 of file 3.
            Assert.Equal("3 1000, 3 1500", string.Join(", ", output.Select(s =>
                s.StandardChannels.Channels.Single(c => c.StandardChannel == Melmevo.DataSource.VBoxChannel.VideoFileName).Value + " " +
                s.StandardChannels.Channels.Single(c => c.StandardChannel == Melmevo.DataSource.VBoxChannel.VideoSyncTime).Value)));
        }
    }
}
