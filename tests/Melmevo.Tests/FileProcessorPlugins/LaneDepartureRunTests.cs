using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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
    public class LaneDepartureRunTests : IDisposable
    {
        private static readonly string[] PluginFiles =
        {
            "Melmevo.VBoxFileProcessor.Persistence.VBOExport.dll",
            "Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin.dll",
            "Melmevo.VBoxFileProcessor.WindowSmoothPlugin.dll",
            "Melmevo.VBoxFileProcessor.LaneDeparturePlugin.dll",
        };

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fplane-" + Guid.NewGuid().ToString("N"));

        public LaneDepartureRunTests()
        {
            Directory.CreateDirectory(Path.Combine(this.folder, "Plugins"));
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        /// <summary>A run due north at 36 km/h, 10 Hz from 10:15:30: about 1 m (0.00054') a sample; longitude minutes positive west.</summary>
        private string Drive(string name, double startLatitudeMinutes, double longitudeMinutes, int samples)
        {
            string path = Path.Combine(this.folder, name + ".vbo");
            var rows = Enumerable.Range(0, samples).Select(i => string.Format(CultureInfo.InvariantCulture,
                "008 {0:000000.00} {1:+00000.000000} {2:+00000.00000} 036.000 000.00 +00100.00", 101530.0 + (i / 10.0), startLatitudeMinutes + (i * 0.00054), longitudeMinutes));
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\nheight\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity heading height\r\n\r\n[data]\r\n" + string.Join("\r\n", rows) + "\r\n", Encoding.ASCII);
            return path;
        }

        [Fact]
        public async Task LaneDeparture_SubjectBesideTheLaneLine_GivesItsDistanceOnTheLeft()
        {
            foreach (string file in PluginFiles)
            {
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(LaneDepartureRunTests).Assembly.Location), file), Path.Combine(this.folder, "Plugins", file));
            }

            // The lane line surveyed over 60 m; the subject drives 20 m along it from 10 m in,
            // 0.00175' of longitude further east.
            string lane = this.Drive("lane", 3119.09973, 58.49637, 60);
            string subject = this.Drive("subject", 3119.09973 + (10 * 0.00054), 58.49637 - 0.00175, 20);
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

            // At 51.985 deg N (prime vertical radius 6391430 m, 100 m up) a minute of longitude is
            // 1145.03 m: 0.00175' is 2.004 m east, so the line is 2.004 m to the subject's left
            // (left distances negative).
            var back = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(output);
            Assert.All(back.Samples, s => Assert.Equal(-2.004, s.CanChannels.Channels.Single(c => c.Name == "Range_Lt").Value, 2));
        }
    }
}
