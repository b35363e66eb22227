using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.VBoxFileProcessor;
using Xunit;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// Lane Departure as the main window runs it: found in the Plugins folder with the plug-ins it
    /// runs inside itself, the subject's file opened, the lane file loaded (the name the file dialog
    /// would give), the output saved as VBO and read back.
    /// </summary>
    public class LaneDepartureRunTests : LaneLineRun
    {
        public LaneDepartureRunTests()
            : base(
                "Melmevo.VBoxFileProcessor.Persistence.VBOExport.dll",
                "Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin.dll",
                "Melmevo.VBoxFileProcessor.WindowSmoothPlugin.dll",
                "Melmevo.VBoxFileProcessor.LaneDeparturePlugin.dll")
        {
        }

        [Fact]
        public async Task LaneDeparture_SubjectBesideTheLaneLine_GivesItsDistanceOnTheLeft()
        {
            // The lane line surveyed over 60 m; the subject drives 20 m along it from 10 m in,
            // 0.00175' of longitude further east.
            string lane = this.Drive("lane", 3119.09973, 58.49637, 60);
            string subject = this.Drive("subject", 3119.09973 + (10 * 0.00054), 58.49637 - 0.00175, 20);
            string output = await this.Process(lane, subject);

            // At 51.985 deg N (prime vertical radius 6391430 m, 100 m up) a minute of longitude is
            // 1145.03 m: 0.00175' is 2.004 m east, so the line is 2.004 m to the subject's left
            // (left distances negative).
            var back = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(output);
            Assert.All(back.Samples, s => Assert.Equal(-2.004, s.CanChannels.Channels.Single(c => c.Name == "Range_Lt").Value, 2));
        }

        [Fact]
        public async Task LaneDeparture_SubjectFileWithATrueHeadingButNoHeading_IsProcessed()
        {
            // As above, but the subject logs its true heading (north) and no GPS heading column.
            string lane = this.Drive("lane", 3119.09973, 58.49637, 60);
            string subject = this.Drive("subject", 3119.09973 + (10 * 0.00054), 58.49637 - 0.00175, 20, true);
            File.WriteAllText(subject, File.ReadAllText(subject).Replace("heading\r\n", string.Empty).Replace(" heading ", " ").Replace(" 036.000 000.00 ", " 036.000 "));
            string output = await this.Process(lane, subject);

            var back = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(output);
            Assert.All(back.Samples, s => Assert.Equal(-2.004, s.CanChannels.Channels.Single(c => c.Name == "Range_Lt").Value, 2));
        }

        private async Task<string> Process(string lane, string subject)
        {
            string output = Path.Combine(this.folder, "out.vbo");

            using (var catalogue = new PluginCatalogue(Path.Combine(this.folder, "Plugins")))
            {
                var run = await Task.Run(() => new MainWindowViewModel(catalogue.Exports) { GetOtherPlugin = catalogue.GetOtherPlugin });
                var plugin = (Melmevo.VBoxFileProcessor.LaneDeparturePlugin.LaneDeparturePluginViewModel)catalogue.ViewModels.Single(c => c.Metadata.ProductIdentifier == "AAN").Value;
                run.Plugin = plugin;
                Assert.True(await Task.Run(() => run.OpenFilesAsync(new[] { subject })), run.Message);
                plugin.TestLoadLaneFile(lane);
                run.SelectedExport = run.Exports.Single(c => c.FileExtension == "vbo");

                Assert.True(await Task.Run(() => run.ProcessAsync(output)), run.Message);
            }

            return output;
        }
    }
}
