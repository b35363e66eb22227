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
    /// The CSV export as the main window runs it: found in the Plugins folder, a VBO file opened and
    /// saved as CSV, the written file read back.
    /// </summary>
    public class CsvExportRunTests : IDisposable
    {
        private const string Export = "Melmevo.VBoxFileProcessor.CSVExport.dll";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fpcsv-" + Guid.NewGuid().ToString("N"));

        public CsvExportRunTests()
        {
            Directory.CreateDirectory(Path.Combine(this.folder, "Plugins"));
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public async Task CsvExport_WritesAColumnPerChannelAndARowPerSample()
        {
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(CsvExportRunTests).Assembly.Location), Export), Path.Combine(this.folder, "Plugins", Export));
            string input = Path.Combine(this.folder, "run.vbo");
            File.WriteAllText(input,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\nheight\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity heading height\r\n\r\n[data]\r\n" +
                "008 101530.00 +03119.09973 +00058.49637 036.000 010.00 +00100.00\r\n" +
                "008 101530.10 +03119.10027 +00058.49637 072.000 010.00 +00100.00\r\n", Encoding.ASCII);
            string output = Path.Combine(this.folder, "run.csv");

            using (var catalogue = new PluginCatalogue(Path.Combine(this.folder, "Plugins")))
            {
                var run = await Task.Run(() => new MainWindowViewModel(catalogue.Exports));
                Assert.True(await Task.Run(() => run.OpenFilesAsync(new[] { input })), run.Message);
                run.SelectedExport = run.Exports.Single(c => c.FileExtension == "csv");
                Assert.True(await Task.Run(() => run.ProcessAsync(output)), run.Message);
            }

            // Time 10:15:30.1 is 36930.1 s; satellites 8 (no flag bits set); speed and heading as
            // logged (each column named as the channel is named in files, with its units); latitude in minutes, longitude in minutes negative west; the flags of the
            // satellites byte (brake trigger, DGPS, sound file, dual antenna) 0; height in metres.
            string[] lines = File.ReadAllLines(output);
            Assert.Equal(new[] { "[File]", "run.vbo", "[Information]", "File created on 13/12/2026 @ 10:15:00", "[Column name]" }, lines.Take(5));
            Assert.Equal("time,satellites,velocity kmh (km/h),heading (°),latitude,longitude,brake trigger,dgps,wavfileindex,dual antenna,height (m)", lines[5]);
            Assert.Equal(8, lines.Length);
            Assert.Equal("36930.1,8,72.00,10,3119.10027,-58.49637,0,0,0,0,100.00", lines[7]);
        }
    }
}
