using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.Tests.TestSuitePlugins
{
    /// <summary>
    /// The first step of a plug-in's run as the program (015) runs it, for the plug-in tests: the
    /// plug-in's view model composed by 015's PluginCatalog from a Plugins folder that holds the
    /// plug-in's assembly. The run on a VBO file goes on in 015's SessionRecordsDistributor, which
    /// opens the file as a session and calls 161's SessionScanInitiatedMain and RecordsReceivedMain;
    /// both hand work to the WPF Application's dispatcher (Helper.ApplicationCurrentDispatcher.Invoke
    /// with an Action, an overload Mono's WindowsBase lacks), so under Mono the run stops there.
    /// </summary>
    internal static class VboRun
    {
        public static PluginViewModelBase Compose(string folder, string assemblyFileName, string productIdentifier)
        {
            string plugins = Path.Combine(folder, "Plugins");
            Directory.CreateDirectory(plugins);
            string built = Path.GetDirectoryName(typeof(VboRun).Assembly.Location);
            File.Copy(Path.Combine(built, assemblyFileName), Path.Combine(plugins, assemblyFileName), true);
            var container = new CompositionContainer(global::VBOXTestSuite.PluginCatalog.Create(plugins));
            return container.GetExports<PluginViewModelBase, IPluginParameter>().Single(e => e.Metadata.ProductIdentifier == productIdentifier).Value;
        }

        /// <summary>A VBO file of a drive logged at 10 Hz from 10:00:00, one speed (km/h) a sample, standing at one place.</summary>
        public static void WriteVbo(string path, IEnumerable<double> speedsKmh)
        {
            var text = new StringBuilder("File created on 14/12/2026 @ 10:00:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\n\r\n[column names]\r\nsats time lat long velocity\r\n\r\n[data]\r\n");
            int sample = 0;
            foreach (double speed in speedsKmh)
            {
                double seconds = sample++ / 10d;
                text.AppendFormat(CultureInfo.InvariantCulture, "008 10{0:00}{1:00.00} +03119.09973 +00058.49637 {2:000.000}\r\n", (int)(seconds / 60), seconds % 60, speed);
            }
            File.WriteAllText(path, text.ToString());
        }

        /// <summary>The file opened and scanned as a session, as the program opens a file.</summary>
        public static async Task<SessionBase> OpenAsync(string path)
        {
            var session = (InMemorySessionBase)await new FileLoadService().OpenFileSessionAsync("host", path, null, new CancellationTokenSource(30000).Token, false);
            await session.ScanAsync();
            return session;
        }

        /// <summary>
        /// The session's run through test setups as the program's TestSetupManager feeds them: its
        /// records made samples of the session, each sample processed in turn at its log rate.
        /// </summary>
        public static void Feed(SessionBase session, IEnumerable<ITestSetup> setups)
        {
            var samples = new Collection<Sample>(session.GetAllRecords().Select(r => r.ToSample(session)).ToList());
            foreach (ITestSetup setup in setups)
            {
                for (int i = 0; i < samples.Count; i++)
                {
                    setup.ProcessData(session.Type, session.GpsLatency ?? 0, samples, session.LogRate, i);
                }
            }
        }

        /// <summary>Speeds at 10 Hz: from the last speed, each phase's change (km/h a second) for its seconds.</summary>
        public static List<double> Speeds(double startKmh, params (double Seconds, double KmhPerSecond)[] phases)
        {
            var speeds = new List<double> { startKmh };
            foreach (var (seconds, kmhPerSecond) in phases)
            {
                double from = speeds[speeds.Count - 1];
                for (int i = 1; i <= Math.Round(seconds * 10); i++)
                {
                    speeds.Add(Math.Round(from + (kmhPerSecond * i / 10), 3));
                }
            }
            return speeds;
        }
    }
}
