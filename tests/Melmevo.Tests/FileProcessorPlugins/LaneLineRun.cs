using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// A Plugins folder holding the given plug-ins (copied from beside the tests), and VBO drives made in it, for the
    /// plug-ins that measure a subject against a surveyed lane line.
    /// </summary>
    public abstract class LaneLineRun : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "fplane-" + Guid.NewGuid().ToString("N"));

        protected LaneLineRun(params string[] pluginFiles)
        {
            Directory.CreateDirectory(Path.Combine(this.folder, "Plugins"));
            foreach (string file in pluginFiles)
            {
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(LaneLineRun).Assembly.Location), file), Path.Combine(this.folder, "Plugins", file));
            }
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// A run due north at 36 km/h, 10 Hz from 10:15:30: about 1 m (0.00054') a sample; longitude minutes positive
        /// west. With <paramref name="trueHeading"/> the file has a true heading channel, north too.
        /// </summary>
        protected string Drive(string name, double startLatitudeMinutes, double longitudeMinutes, int samples, bool trueHeading = false)
        {
            string path = Path.Combine(this.folder, name + ".vbo");
            var rows = Enumerable.Range(0, samples).Select(i => string.Format(CultureInfo.InvariantCulture,
                "008 {0:000000.00} {1:+00000.000000} {2:+00000.00000} 036.000 000.00 +00100.00" + (trueHeading ? " 000.00" : string.Empty), 101530.0 + (i / 10.0), startLatitudeMinutes + (i * 0.00054), longitudeMinutes));
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\nheight\r\n" + (trueHeading ? "True_Head\r\n" : string.Empty) + "\r\n" +
                "[column names]\r\nsats time lat long velocity heading height" + (trueHeading ? " True_Head" : string.Empty) + "\r\n\r\n[data]\r\n" + string.Join("\r\n", rows) + "\r\n", Encoding.ASCII);
            return path;
        }
    }
}
