using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBoxFileProcessor;
using VBOXFileProcessor;
using Xunit;

namespace Melmevo.Tests.FileProcessor
{
    /// <summary>
    /// The run as the main window drives it: VBO input opened, the export picked from those the
    /// program finds in its Plugins folder (taken from the program's own), the output written and read
    /// back. (Most plug-in view models need WPF, so most runs here have no plug-in: the input goes to
    /// the export as read.)
    /// </summary>
    public class FileProcessorRunTests : IDisposable
    {
        private static readonly string[] PluginFiles =
        {
            "Melmevo.VBoxFileProcessor.Persistence.VBOExport.dll",
            "Melmevo.VBoxFileProcessor.Persistence.VBCExport.dll",
            "Melmevo.VBoxFileProcessor.CSVExport.dll",
            "Melmevo.VBoxFileProcessor.KMLExport.dll",
            "Melmevo.VBoxFileProcessor.MultiVboExport.dll",
            "Melmevo.VBoxFileProcessor.YawRateRotPlugin.dll",
            "Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin.dll",
        };

        /// <summary>
        /// The Plugins folder of the program's own output folder as its build leaves it (103's bin,
        /// in the tests' own configuration).
        /// </summary>
        internal static readonly string ProgramPlugins = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(typeof(FileProcessorRunTests).Assembly.Location), "..", "..", "..", "..", "..",
            "103_MelmevoVBoxFileProcessor", "bin", new DirectoryInfo(Path.GetDirectoryName(typeof(FileProcessorRunTests).Assembly.Location)).Parent.Name, "net48", App.PluginFolderName));

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fprun-" + Guid.NewGuid().ToString("N"));
        private readonly PluginCatalogue catalogue;
        private readonly MainWindowViewModel run;

        public FileProcessorRunTests()
        {
            string plugins = Path.Combine(this.folder, "Plugins");
            Directory.CreateDirectory(plugins);
            Directory.CreateDirectory(Path.Combine(this.folder, "out"));
            foreach (string file in PluginFiles)
            {
                File.Copy(Path.Combine(ProgramPlugins, file), Path.Combine(plugins, file));
            }

            this.catalogue = new PluginCatalogue(plugins);
            // Made and driven off the test's synchronisation context, as the window's dispatcher keeps
            // its own running while files are read and written.
            this.run = Task.Run(() => new MainWindowViewModel(this.catalogue.Exports)).Result;
        }

        public void Dispose()
        {
            this.catalogue.Dispose();
            Directory.Delete(this.folder, true);
        }

        /// <summary>A VBO file of rows "sats time lat long velocity heading height"; longitude minutes positive west.</summary>
        private string WriteVbo(string name, params string[] rows)
        {
            string path = Path.Combine(this.folder, name);
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\nheight\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity heading height\r\n\r\n[data]\r\n" + string.Join("\r\n", rows) + "\r\n", Encoding.ASCII);
            return path;
        }

        private string Out(string name) => Path.Combine(this.folder, "out", name);

        private async Task Process(string extension, string output, params string[] inputs)
        {
            Assert.True(await Task.Run(() => this.run.OpenFilesAsync(inputs)), this.run.Message);
            this.run.SelectedExport = this.run.Exports.Single(c => c.FileExtension == extension);
            Assert.True(await Task.Run(() => this.run.ProcessAsync(output)), this.run.Message);
        }

        [Fact]
        public async Task VboExport_WritesTheInputBackAsVbo()
        {
            string input = this.WriteVbo("run.vbo",
                "008 101530.00 +03119.09973 +00058.49637 036.000 010.00 +00100.00",
                "008 101530.10 +03119.10027 +00058.49637 072.000 010.00 +00100.00");

            await this.Process("vbo", this.Out("run.vbo"), input);

            var back = Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(this.Out("run.vbo"));
            // 10:15:30.10 is 36930.1 s; the second row's speed and latitude come back as written.
            Assert.Equal(new[] { 36930.0, 36930.1 }, back.Samples.Select(s => Math.Round(s.StandardChannels.Channels.Single(c => c.StandardChannel == VBoxChannel.Time).Value, 3)));
            Assert.Equal(72.0, back.Samples.Last().StandardChannels.Channels.Single(c => c.StandardChannel == VBoxChannel.Speed).Value);
            Assert.Equal(3119.10027, back.Samples.Last().StandardChannels.Channels.Single(c => c.StandardChannel == VBoxChannel.Latitude).Value, 6);
            Assert.Equal(-58.49637, back.Samples.Last().StandardChannels.Channels.Single(c => c.StandardChannel == VBoxChannel.Longitude).Value, 6);
        }

        [Fact]
        public async Task KmlExport_WritesThePathInDegreesSkippingSlowSamples()
        {
            string input = this.WriteVbo("run.vbo",
                "008 101530.00 +03119.09973 +00058.49637 036.000 010.00 +00100.00",
                "008 101530.10 +03119.10027 +00058.49637 002.000 010.00 +00100.00");

            await this.Process("kml", this.Out("run.kml"), input);

            var kml = System.Xml.Linq.XDocument.Load(this.Out("run.kml"));
            string[] points = kml.Descendants().Single(e => e.Name.LocalName == "coordinates").Value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the first sample is at 4 km/h or more: 58.49637' W is -0.9749395 deg, 3119.09973' N is 51.98499550 deg, 100 m.
            double[] point = points.Single().Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(-0.9749395, point[0], 7);
            Assert.Equal(51.9849955, point[1], 7);
            Assert.Equal(100.0, point[2], 6);
        }

        [Fact]
        public async Task MultiVboExport_WritesSeveralFilesIntoOneInTheirOrder()
        {
            string first = this.WriteVbo("a.vbo", "008 101530.00 +03119.09973 +00058.49637 036.000 010.00 +00100.00");
            string second = this.WriteVbo("b.vbo", "008 101531.00 +03119.10027 +00058.49637 072.000 010.00 +00100.00");

            await this.Process("mvbo", this.Out("runs.mvbo"), first, second);

            string written = Directory.GetFiles(Path.Combine(this.folder, "out"), "*.mvbo").Single();
            string[] lines = File.ReadAllLines(written);
            string[] rows = lines.SkipWhile(l => l != "[data]").Skip(1).ToArray();
            Assert.Single(lines, "[header]");
            Assert.Equal(2, rows.Length);
            Assert.StartsWith("008 101530.00 ", rows[0]);
            Assert.StartsWith("008 101531.00 ", rows[1]);
        }

        /// <summary>Due north at 36 km/h, 10 Hz: 1 m a sample.</summary>
        private static readonly string[] NorthRows = Enumerable.Range(0, 60).Select(i => string.Format(CultureInfo.InvariantCulture, "008 {0:000000.00} {1:+00000.000000} +00058.49637 036.000 000.00 +00100.00",
            101530.0 + i / 10.0, 3119.09973 + i / 1852.0)).ToArray();

        [Fact]
        public async Task VbcExport_WritesTheLaneFromItsFirstPoint()
        {
            string first = this.WriteVbo("a.vbo", NorthRows);
            string second = this.WriteVbo("b.vbo", NorthRows);

            await this.Process("vbc", this.Out("lane.vbc"), first, second);

            // The lane file is written in the background once the export has the lane.
            byte[] vbc = await ReadWhenWritten(this.Out("a.vbc"));
            // After the structure marker: the point count, then the origin in radians and metres. The
            // origin is the first sample: 3119.09973' N = 51.9849955 deg = 0.9073093 rad, 58.49637' W =
            // -0.9749395 deg = -0.0170159 rad, 100 m; all 60 samples are above the minimum speed and
            // under the point limit.
            int marker = Enumerable.Range(0, vbc.Length - 4).First(i => BitConverter.ToUInt32(vbc, i) == 0xAAAAAAAAu);
            Assert.Equal(60, BitConverter.ToInt32(vbc, marker + 4));
            Assert.Equal(0.9073093, BitConverter.ToDouble(vbc, marker + 8), 7);
            Assert.Equal(-0.0170159, BitConverter.ToDouble(vbc, marker + 16), 7);
            Assert.Equal(100.0, BitConverter.ToDouble(vbc, marker + 24), 6);
            // The last point (east, north, down, heading, curvature as floats) lies north of the origin, heading north.
            int last = marker + 32 + (20 * 59);
            Assert.Equal(0.0, BitConverter.ToSingle(vbc, last), 3);
            Assert.Equal(56.6, BitConverter.ToSingle(vbc, last + 4), 1);
            Assert.Equal(1.0, Math.Cos(BitConverter.ToSingle(vbc, last + 12) * Math.PI / 180), 6);
        }

        [Fact]
        public async Task VbcSave_AfterALaneDataRunAtTheMiddle_TakesTheOriginAtTheFirstPoint()
        {
            string first = this.WriteVbo("a.vbo", NorthRows);
            string second = this.WriteVbo("b.vbo", NorthRows);
            var lane = (Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin.LaneDataGenerationPluginViewModel)this.catalogue.ViewModels.Single(c => c.Metadata.ProductIdentifier == "AAO").Value;
            lane.AtStart = false;
            lane.AtMiddle = true;
            this.run.Plugin = lane;
            await this.Process("vbc", this.Out("middle.vbc"), first);

            // Without a plug-in the VBC export is offered for several files.
            this.run.Plugin = null;
            await this.Process("vbc", this.Out("plain.vbc"), first, second);

            // The origin's latitude: sample 29 (3119.09973' + 29 m) for the middle, then the first sample.
            byte[] middle = await ReadWhenWritten(this.Out("middle.vbc"));
            byte[] plain = await ReadWhenWritten(this.Out("a.vbc"));
            Assert.Equal(0.9073139, BitConverter.ToDouble(middle, Enumerable.Range(0, middle.Length - 4).First(i => BitConverter.ToUInt32(middle, i) == 0xAAAAAAAAu) + 8), 7);
            Assert.Equal(0.9073093, BitConverter.ToDouble(plain, Enumerable.Range(0, plain.Length - 4).First(i => BitConverter.ToUInt32(plain, i) == 0xAAAAAAAAu) + 8), 7);
        }

        private static async Task<byte[]> ReadWhenWritten(string path)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        if (memory.Length > 0)
                        {
                            return memory.ToArray();
                        }
                    }
                }
                catch (IOException)
                {
                }

                await Task.Delay(100);
            }

            return File.ReadAllBytes(path);
        }

        [Fact]
        public async Task Plugin_InputWithoutItsRequiredChannel_IsRefusedNamingItAndWritesNothing()
        {
            // The radius-of-turn plug-in needs the speed channel; the plug-in is found as the program finds it.
            const string Plugin = "Melmevo.VBoxFileProcessor.YawRateRotPlugin.dll";
            string plugins = Path.Combine(this.folder, "YawRate");
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(ProgramPlugins, Plugin), Path.Combine(plugins, Plugin));
            string input = Path.Combine(this.folder, "nospeed.vbo");
            File.WriteAllText(input,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\n\r\n" +
                "[column names]\r\nsats time lat long\r\n\r\n[data]\r\n008 101530.00 +03119.09973 +00058.49637\r\n008 101530.10 +03119.10027 +00058.49637\r\n");

            using (var found = new PluginCatalogue(plugins))
            {
                this.run.Plugin = found.ViewModels.Single().Value;
                Assert.True(await Task.Run(() => this.run.OpenFilesAsync(new[] { input })));
                this.run.SelectedExport = this.run.Exports.Single(c => c.FileExtension == "vbo");

                Assert.False(await Task.Run(() => this.run.ProcessAsync(this.Out("run.vbo"))));
            }

            Assert.Contains(VBoxChannel.Speed.LocalisedString(), this.run.Message);
            Assert.False(File.Exists(this.Out("run.vbo")));
        }

        [Fact]
        public async Task SecondRun_OnTheSameFile_StartsFromTheFileAsOpened()
        {
            string input = this.WriteVbo("run.vbo",
                "008 101530.00 +03119.09973 +00058.49637 036.000 010.00 +00100.00",
                "008 101530.10 +03119.10027 +00058.49637 072.000 010.00 +00100.00");
            this.run.Plugin = this.catalogue.ViewModels.Single(c => c.Metadata.ProductIdentifier == "AAB").Value;
            await this.Process("vbo", this.Out("rot.vbo"), input);

            // The same open file saved again without the plug-in: its own channels, not the last run's.
            this.run.Plugin = null;
            this.run.SelectedExport = this.run.Exports.Single(c => c.FileExtension == "vbo");
            Assert.True(await Task.Run(() => this.run.ProcessAsync(this.Out("plain.vbo"))), this.run.Message);

            Assert.Equal("ROT", Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(this.Out("rot.vbo")).Details.AvailableCanChannels.Single().Name);
            Assert.Empty(Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile.LoadSynchronously(this.Out("plain.vbo")).Details.AvailableCanChannels);
        }

        [Fact]
        public async Task Export_InputWithoutARequiredChannel_IsRefusedNamingItAndWritesNothing()
        {
            string input = Path.Combine(this.folder, "nospeed.vbo");
            File.WriteAllText(input,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\n\r\n" +
                "[column names]\r\nsats time lat long\r\n\r\n[data]\r\n008 101530.00 +03119.09973 +00058.49637\r\n");
            Assert.True(await Task.Run(() => this.run.OpenFilesAsync(new[] { input })));
            this.run.SelectedExport = this.run.Exports.Single(c => c.FileExtension == "kml");

            Assert.False(await Task.Run(() => this.run.ProcessAsync(this.Out("run.kml"))));

            Assert.Contains(VBoxChannel.Speed.LocalisedString(false), this.run.Message);
            Assert.DoesNotContain(VBoxChannel.Latitude.LocalisedString(false), this.run.Message);
            Assert.False(File.Exists(this.Out("run.kml")));
        }
    }
}
