using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Melmevo.VBoxFileProcessor;
using Xunit;

namespace Melmevo.Tests.FileProcessor
{
    /// <summary>
    /// The ADAS plug-ins run as the main window runs them: found in the Plugins folder with the
    /// plug-ins they run inside themselves, the subject's VBO file opened, the plug-in picked and set
    /// up, the output saved through the VBO export and read back. (The intersection, lane departure
    /// and auto parking view models hold their map drawings and lane colours, WPF types that Mono
    /// cannot load, so they are left out of the folder here.)
    /// </summary>
    public class AdasPluginRunTests : IDisposable
    {
        private static readonly string[] PluginFiles =
        {
            "Melmevo.VBoxFileProcessor.Persistence.VBOExport.dll",
            "Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin.dll",
            "Melmevo.VBoxFileProcessor.WindowSmoothPlugin.dll",
            "Melmevo.VBoxFileProcessor.ButterworthFilterPlugin.dll",
            "Melmevo.VBoxFileProcessor.VehicleSeparationPlugin.dll",
            "Melmevo.VBoxFileProcessor.InterruptionPlugin.dll",
        };

        /// <summary>One hundredth of a minute of latitude at 51.985 deg N, in metres (meridian radius 6375133.5 m).</summary>
        private const double HundredthMinuteNorth = 18.5445;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fpadas-" + Guid.NewGuid().ToString("N"));
        private readonly PluginCatalogue catalogue;
        private readonly MainWindowViewModel run;

        public AdasPluginRunTests()
        {
            string plugins = Path.Combine(this.folder, "Plugins");
            Directory.CreateDirectory(plugins);
            foreach (string file in PluginFiles)
            {
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(AdasPluginRunTests).Assembly.Location), file), Path.Combine(plugins, file));
            }

            this.catalogue = new PluginCatalogue(plugins);
            this.run = Task.Run(() => new MainWindowViewModel(this.catalogue.Exports) { GetOtherPlugin = this.catalogue.GetOtherPlugin }).Result;
        }

        public void Dispose()
        {
            this.catalogue.Dispose();
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// A run due north at 10 Hz from 10:15:30, one row a sample: at 36 km/h each is about 1 m
        /// (0.00054') further north, at 18 km/h half that; longitude minutes positive west.
        /// </summary>
        private string Drive(string name, double startLatitudeMinutes, double longitudeMinutes, double speedKmh = 36, int samples = 30)
        {
            double step = 0.00054 * speedKmh / 36;
            string path = Path.Combine(this.folder, name + ".vbo");
            var rows = Enumerable.Range(0, samples).Select(i => string.Format(CultureInfo.InvariantCulture,
                "008 {0:000000.00} {1:+00000.000000} {2:+00000.00000} {3:000.000} 000.00 +00100.00", 101530.0 + (i / 10.0), startLatitudeMinutes + (i * step), longitudeMinutes, speedKmh));
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\nheight\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity heading height\r\n\r\n[data]\r\n" + string.Join("\r\n", rows) + "\r\n", Encoding.ASCII);
            return path;
        }

        private T Pick<T>(string productIdentifier)
            where T : VBoxFileProcessorPluginBase
        {
            var plugin = (T)this.catalogue.ViewModels.Single(c => c.Metadata.ProductIdentifier == productIdentifier).Value;
            this.run.Plugin = plugin;
            return plugin;
        }

        /// <summary>Opens the subject, runs the picked plug-in, saves as VBO and gives the samples read back.</summary>
        private async Task<List<Melmevo.FileRoutines.Sample>> Process(string subject, Action setUp)
        {
            Assert.True(await Task.Run(() => this.run.OpenFilesAsync(new[] { subject })), this.run.Message);
            setUp();
            this.run.SelectedExport = this.run.Exports.Single(c => c.FileExtension == "vbo");
            string output = Path.Combine(this.folder, "out.vbo");
            Assert.True(await Task.Run(() => this.run.ProcessAsync(output)), this.run.Message);
            return Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(output).Samples.ToList();
        }

        private static double Channel(Melmevo.FileRoutines.Sample sample, string name) => sample.CanChannels.Channels.Single(c => c.Name == name).Value;

        [Fact]
        public async Task VehicleSeparation_CatchingUpATargetAhead_GivesRangeAndTimeToCollision()
        {
            // The subject at 36 km/h closes on a target 0.01' (18.54 m) ahead at 18 km/h.
            string subject = this.Drive("subject", 3119.09973, 58.49637);
            string target = this.Drive("target", 3119.10973, 58.49637, 18);
            var plugin = this.Pick<Melmevo.VBoxFileProcessor.VehicleSeparationPlugin.VehicleSeparationPluginViewModel>("AAP");

            var output = await this.Process(subject, () => plugin.TestLoadTargetVehicleFile(target));

            // Both antennas are the measurement points (the fixed point, no offset). After 29
            // samples the gap is 0.01' - 29 x 0.00027' = 0.00217', 4.024 m, closed at 18 km/h
            // (5 m/s): 0.805 s to collision.
            var last = output.Last();
            Assert.Equal(0.00217 * HundredthMinuteNorth * 100, Channel(last, "Range-tg1"), 2);
            Assert.Equal(0.00217 * HundredthMinuteNorth * 100 / 5, Channel(last, "T2Csv-tg1"), 2);
        }

        [Fact]
        public async Task Interruption_VehicleCuttingInBetween_GivesItsRangeFromTheSubjectAndFromTheTarget()
        {
            // The target is 0.01' ahead and a vehicle 0.005' ahead cuts in between, both at 18 km/h;
            // the subject closes on them at 36 km/h.
            string subject = this.Drive("subject", 3119.09973, 58.49637);
            string target = this.Drive("target", 3119.10973, 58.49637, 18);
            string cutIn = this.Drive("cutin", 3119.10473, 58.49637, 18);
            var plugin = this.Pick<Melmevo.VBoxFileProcessor.InterruptionPlugin.InterruptionPluginViewModel>("AAR");

            var output = await this.Process(subject, () =>
            {
                plugin.TestLoadTargetVehicleFile(target);
                plugin.TestLoadInterruptionVehicleFile(cutIn);
            });

            var last = output.Last();
            // After 29 samples the target is 0.01' - 29 x 0.00027' = 0.00217' (4.024 m) ahead of the
            // subject, the vehicle cutting in 0.005' - 0.00783' = -0.00283' (5.248 m behind: passed),
            // and that vehicle stays 0.005' (9.272 m) behind the target.
            Assert.Equal(0.00217 * HundredthMinuteNorth * 100, Channel(last, "LngRsv-tg"), 2);
            Assert.Equal(-0.00283 * HundredthMinuteNorth * 100, Channel(last, "LngRsv-in"), 2);
            Assert.Equal(-0.005 * HundredthMinuteNorth * 100, Channel(last, "LngRtg-in"), 2);
        }
    }
}
