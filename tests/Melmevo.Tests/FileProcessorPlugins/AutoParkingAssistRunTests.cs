using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.VBoxFileProcessor;
using Xunit;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// Auto Parking Assist as the main window runs it: found in the Plugins folder with the
    /// plug-ins it runs inside itself, the subject's file opened, a side of the bay loaded from a
    /// lane file (the name the file dialog would give), a measurement point added, the output saved
    /// as VBO and read back.
    /// </summary>
    public class AutoParkingAssistRunTests : LaneLineRun
    {
        public AutoParkingAssistRunTests()
            : base(
                "Melmevo.VBoxFileProcessor.Persistence.VBOExport.dll",
                "Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin.dll",
                "Melmevo.VBoxFileProcessor.WindowSmoothPlugin.dll",
                "Melmevo.VBoxFileProcessor.AutoParkingAssistPlugin.dll")
        {
        }

        [Fact]
        public async Task AutoParkingAssist_PointBesideASideOfTheBay_GivesItsDistanceFromThatSide()
        {
            // The lane line surveyed over 60 m; the subject drives 20 m along it from 10 m in,
            // 0.00175' of longitude further east.
            string lane = this.Drive("lane", 3119.09973, 58.49637, 60, true);
            string subject = this.Drive("subject", 3119.09973 + (10 * 0.00054), 58.49637 - 0.00175, 20, true);
            string output = Path.Combine(this.folder, "out.vbo");

            using (var catalogue = new PluginCatalogue(Path.Combine(this.folder, "Plugins")))
            {
                var run = await Task.Run(() => new MainWindowViewModel(catalogue.Exports) { GetOtherPlugin = catalogue.GetOtherPlugin });
                var plugin = (Melmevo.VBoxFileProcessor.AutoParkingAssistPlugin.AutoParkingAssistPluginViewModel)catalogue.ViewModels.Single(c => c.Metadata.ProductIdentifier == "AAU").Value;
                run.Plugin = plugin;
                Assert.True(await Task.Run(() => run.OpenFilesAsync(new[] { subject })), run.Message);
                plugin.TestLoadLaneFile("1", lane);
                plugin.AddMeasurementPointCommand.Execute(null);
                run.SelectedExport = run.Exports.Single(c => c.FileExtension == "vbo");

                Assert.True(await Task.Run(() => run.ProcessAsync(output)), run.Message);
            }

            // At 51.985 deg N (prime vertical radius 6391430 m, 100 m up) a minute of longitude is
            // 1145.03 m: 0.00175' is 2.004 m, the distance of the point (on the antenna) from side 1.
            var back = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(output);
            Assert.All(back.Samples, s => Assert.Equal(2.004, s.CanChannels.Channels.Single(c => c.Name == "p1_s1_range").Value, 2));
        }
    }
}
