using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Melmevo.VBoxFileProcessor;
using Xunit;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// File Combination as the main window runs it: the plug-in found in the Plugins folder, a
    /// second file added to merge, the run's file opened, a channel of the second file ticked, the
    /// output saved as VBO and read back. (The plug-in's own file adding holds its file dialog,
    /// which Mono cannot load, so the file goes into its list as that method puts it there.)
    /// </summary>
    public class FileCombinationRunTests : IDisposable
    {
        private static readonly string[] PluginFiles =
        {
            "Melmevo.VBoxFileProcessor.Persistence.VBOExport.dll",
            "Melmevo.VBoxFileProcessor.FileCombinationPlugin.dll",
        };

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fpcomb-" + Guid.NewGuid().ToString("N"));

        public FileCombinationRunTests()
        {
            Directory.CreateDirectory(Path.Combine(this.folder, "Plugins"));
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        private string Vbo(string name, string extraChannel, params string[] rows)
        {
            string path = Path.Combine(this.folder, name + ".vbo");
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\nheight\r\n" + extraChannel + "\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity heading height " + extraChannel + "\r\n\r\n[data]\r\n" + string.Join("\r\n", rows) + "\r\n", Encoding.ASCII);
            return path;
        }

        [Fact]
        public async Task FileCombination_AddsTheOtherFilesChannelInterpolatedAtEachTime()
        {
            foreach (string file in PluginFiles)
            {
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(FileCombinationRunTests).Assembly.Location), file), Path.Combine(this.folder, "Plugins", file));
            }

            string input = this.Vbo("run", "wheel",
                "008 101530.00 +03119.09973 +00058.49637 036.000 010.00 +00100.00 1.0",
                "008 101530.10 +03119.10027 +00058.49637 036.000 010.00 +00100.00 2.0",
                "008 101530.20 +03119.10081 +00058.49637 036.000 010.00 +00100.00 3.0");
            // The pedal logger at 5 Hz over the same time.
            string other = this.Vbo("pedal", "pedal",
                "008 101530.00 +03119.09973 +00058.49637 036.000 010.00 +00100.00 10.0",
                "008 101530.20 +03119.10081 +00058.49637 036.000 010.00 +00100.00 20.0");
            string output = Path.Combine(this.folder, "out.vbo");

            using (var catalogue = new PluginCatalogue(Path.Combine(this.folder, "Plugins")))
            {
                var run = await Task.Run(() => new MainWindowViewModel(catalogue.Exports) { GetOtherPlugin = catalogue.GetOtherPlugin });
                var plugin = (Melmevo.VBoxFileProcessor.FileCombinationPlugin.FileCombinationPluginViewModel)catalogue.ViewModels.Single(c => c.Metadata.ProductIdentifier == "AAH").Value;
                run.Plugin = plugin;
                plugin.OtherVboFiles.Add(new VBOFile(other, Melmevo.DataSource.VBoxChannel.Time));
                Assert.True(await Task.Run(() => run.OpenFilesAsync(new[] { input })), run.Message);
                plugin.OtherCanChannels.Single(c => c.Name == "pedal").Selected = true;
                plugin.Interpolate = true;
                run.SelectedExport = run.Exports.Single(c => c.FileExtension == "vbo");

                Assert.True(await Task.Run(() => run.ProcessAsync(output)), run.Message);
            }

            // 10:15:30.1 is half way between the pedal's 10 at 30.0 and 20 at 30.2.
            var back = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(output);
            Assert.Equal("1 10, 2 15, 3 20", string.Join(", ", back.Samples.Select(s =>
                s.CanChannels.Channels.Single(c => c.Name == "wheel").Value + " " + s.CanChannels.Channels.Single(c => c.Name == "pedal").Value)));
        }
    }
}
