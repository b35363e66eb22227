using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Licensing;
using Melmevo.VBoxFileProcessor;
using VBOXFileProcessor;
using Xunit;

namespace Melmevo.Tests.FileProcessor
{
    public class FileProcessorTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fp-" + Guid.NewGuid().ToString("N"));

        public FileProcessorTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        private string WriteCsv(params string[] lines)
        {
            string path = Path.Combine(this.folder, "input.csv");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void CsvInput_GivesChannelsUnitsTimesAndLogRate()
        {
            string time = VBoxChannel.Time.ToString();
            var file = new CsvFile(this.WriteCsv(time + ",PedalX1,WheelX2", "s,N,deg", "093015.00,5,1", "093015.05,6,2", "093015.10,7,3"));

            Assert.True(file.HasData);
            Assert.Equal(VBoxChannel.Time, file.AvailableChannels);
            Assert.Equal(new[] { "PedalX1 N", "WheelX2 deg" }, file.AvailableCanChannels.Select(c => c.Name + " " + c.Units));
            Assert.Equal(34215.0, (double)file.StartUtcTime.Value, 6);
            Assert.Equal(34215.1, (double)file.EndUtcTime.Value, 6);
            Assert.Equal(20.0, file.LogRateHz, 3);
        }

        [Fact]
        public void CsvInput_WithoutUnitsRow_TakesSecondLineAsData()
        {
            string time = VBoxChannel.Time.ToString();
            var file = new CsvFile(this.WriteCsv(time + ",PedalX1", "093015.00,5", "093015.10,6"));

            Assert.Equal(string.Empty, file.AvailableCanChannels.Single().Units);
            Assert.Equal(34215.0, (double)file.StartUtcTime.Value, 6);
            Assert.Equal(10.0, file.LogRateHz, 3);
        }

        [Fact]
        public void CsvInput_WithUnnamedColumn_GivesEachChannelItsOwnColumn()
        {
            string time = VBoxChannel.Time.ToString();
            var file = new CsvFile(this.WriteCsv(time + ",,PedalX1", "s,,N", "093015.00,3,5", "093015.05,4,6"));

            var samples = file.Samples.ToList();

            Assert.Equal(new[] { 34215.0, 34215.05 }, samples.Select(s => Math.Round(s.StandardChannels.Channels.Single().Value, 6)));
            Assert.Equal(new[] { "PedalX1 N 5", "PedalX1 N 6" }, samples.Select(s => s.CanChannels.Channels.Single()).Select(c => c.Name + " " + c.Units + " " + c.Value));
        }

        [Fact]
        public void CsvInput_WithoutTimeColumn_IsRejected()
        {
            string latitude = VBoxChannel.Latitude.ToString();
            var error = Assert.Throws<Exception>(() => new CsvFile(this.WriteCsv(latitude + ",PedalX1", "min,N", "3001.5,1")));

            Assert.Equal("The input CSV does not contain the expected number of channels.", error.Message);
        }

        [Fact]
        public void VboInput_LoadsAndNamesMissingRequiredChannels()
        {
            string path = Path.Combine(this.folder, "run.vbo");
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity\r\n\r\n[data]\r\n" +
                "008 101530.00 +03119.09973 +00058.49637 036.000\r\n008 101531.00 +03119.09980 +00058.49600 072.000\r\n");

            var file = new VBOFile(path, VBoxChannel.Speed | VBoxChannel.Heading);

            Assert.True(file.HasData);
            Assert.Equal(2, file.Samples.Count());
            Assert.Equal(36930.0, (double)file.StartUtcTime.Value, 6);
            Assert.Equal(1.0, file.LogRateHz);
            Assert.Contains(VBoxChannel.Heading.LocalisedString(false), file["Display"]);
            Assert.DoesNotContain(VBoxChannel.Speed.LocalisedString(false), file["Display"]);
        }

        [Fact]
        public void AdditionalFilesCopy_WithAFileRenamed_LeavesTheOriginalListAsItWas()
        {
            var files = new AdditionalFileInformations { new AdditionalFileInformation { FileName = "left.csv", SourcePluginID = "A" } };

            var copy = (AdditionalFileInformations)files.Clone();
            copy[0].FileName = "right.csv";

            Assert.Equal("left.csv", files[0].FileName);
        }

        [Fact]
        public void ProgramStart_WithoutRegistration_LeavesSoftwareUnregistered()
        {
            Assert.False(RegistrationEntryPoint.RegisterTheSoftware(VBoxFileProcessorPluginBase.SoftwareRegistrationCode));
        }

        [Fact]
        public void ProgramFolder_GivesPluginsWithTheirProductCodesAndWhatTheyLoad()
        {
            // The plug-in as the program's build leaves it in its Plugins folder.
            const string Plugin = "Melmevo.VBoxFileProcessor.YawRateRotPlugin.dll";
            string plugins = FileProcessorRunTests.ProgramPlugins;
            string program = Path.GetDirectoryName(plugins);
            File.Copy(Path.Combine(plugins, Plugin), Path.Combine(this.folder, Plugin));

            using (var catalogue = new PluginCatalogue(this.folder))
            {
                var plugin = catalogue.ViewModels.Single().Metadata;
                Assert.Equal("AAB", plugin.ProductIdentifier);
                Assert.Equal("Radius of Turn From Yaw Rate", plugin.ProductName);
                Assert.False(plugin.RequiresRegistration);
            }

            // Every assembly that a plug-in or export of that folder loads, and those load in turn, is
            // beside the program or in its Plugins folder: those of the solution and the packages, which
            // the build puts beside the tests (the framework's come from the GAC; WPF's stand-ins beside
            // the tests are not WPF's own, whose key differs).
            string tests = Path.GetDirectoryName(typeof(FileProcessorTests).Assembly.Location);
            var seen = new HashSet<string>(Directory.GetFiles(plugins, "*.dll"), StringComparer.OrdinalIgnoreCase);
            var walk = new Queue<string>(seen);
            var missing = new List<string>();
            while (walk.Count > 0)
            {
                string file = walk.Dequeue();
                foreach (AssemblyName reference in Assembly.LoadFrom(file).GetReferencedAssemblies())
                {
                    string built = Path.Combine(tests, reference.Name + ".dll");
                    if (!File.Exists(built) || !(AssemblyName.GetAssemblyName(built).GetPublicKeyToken() ?? new byte[0]).SequenceEqual(reference.GetPublicKeyToken() ?? new byte[0]))
                    {
                        continue;
                    }

                    string found = new[] { program, plugins }.Select(c => Path.Combine(c, reference.Name + ".dll")).FirstOrDefault(File.Exists);
                    if (found == null)
                    {
                        missing.Add(Path.GetFileName(file) + " -> " + reference.Name);
                    }
                    else if (seen.Add(found))
                    {
                        walk.Enqueue(found);
                    }
                }
            }

            Assert.Empty(missing);
        }

        [Fact]
        public void ProgramFolder_HoldsTheMarkupOfEachPluginView()
        {
            // A view that the program finds in its Plugins folder loads its markup from its own assembly
            // ("/<assembly>;component/<view>.xaml"), the BAML resource "<view>.baml" of "<assembly>.g.resources";
            // without it the view throws when the main window shows it.
            var missing = new List<string>();
            foreach (string file in Directory.GetFiles(FileProcessorRunTests.ProgramPlugins, "*.dll"))
            {
                Assembly assembly = Assembly.LoadFrom(file);
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(c => c != null).ToArray();
                }

                var baml = new HashSet<string>();
                Stream resources = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources");
                if (resources != null)
                {
                    using (var reader = new ResourceReader(resources))
                    {
                        var entry = reader.GetEnumerator();
                        while (entry.MoveNext())
                        {
                            baml.Add((string)entry.Key);
                        }
                    }
                }

                missing.AddRange(types.Where(c => c.IsDefined(typeof(VBoxFileProcessorPluginUIAttribute), false) && !baml.Contains(c.Name.ToLowerInvariant() + ".baml"))
                    .Select(c => Path.GetFileName(file) + ": " + c.Name));
            }

            Assert.Empty(missing);
        }
    }
}
