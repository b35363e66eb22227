using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.Tests.TestSuitePlugins
{
    /// <summary>
    /// A plug-in's run as the program (015) runs it, for the plug-in tests. The plug-in's view model
    /// is composed by 015's PluginCatalog from a Plugins folder that holds the plug-in's assembly;
    /// the window adds a test as a copy of it (Dockable.Clone), which its service initialises: the
    /// plug-in base gives the new test new settings of its conditions' class (under Mono the
    /// initialisation stops at the graph list, see NewTest). The run on a VBO file
    /// goes on in 015's SessionRecordsDistributor, which opens the file as a session and calls 161's
    /// SessionScanInitiatedMain and RecordsReceivedMain; both hand work to the WPF Application's
    /// dispatcher, and the session's information (PluginLevelSessionInfo) that the results grid is
    /// made over does too, so under Mono the run stops there. Below that point the tests take the
    /// test setups from the plug-in's own service (AllTestSetups, as the session's grid asks for
    /// them on its first record) and pass each sample to them as the grid passes them (the
    /// session's samples and the index of the one processed).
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

        /// <summary>
        /// A new test of the plug-in, as the window adds one: a new view model of its type, which
        /// the plug-in base initialises (Dockable.Clone, PluginInitialisedMain). Under Mono that
        /// initialisation stops at the graph list (GraphAreaViewModel holds WPF mouse types), so
        /// the test takes the step of it that gives a new test its settings.
        /// </summary>
        public static T NewTest<T>(T plugin) where T : PluginViewModelBase
        {
            var test = (T)Activator.CreateInstance(plugin.GetType());
            test.InitialiseSettings();
            return test;
        }

        /// <summary>The new test's settings, of the class its test conditions take.</summary>
        public static TSettings Settings<TSettings>(PluginViewModelBase plugin) where TSettings : Melmevo.VBOXTestSuite.PluginBase.Settings.SettingsBase
        {
            return (TSettings)plugin.MySetting;
        }

        /// <summary>The test setups of a session, as the plug-in's service gives them to the session's grid.</summary>
        public static List<ITestSetup> Setups(MultipleRunsTestViewModel plugin, SessionDataBase sessionData = null)
        {
            return ((ITestService)plugin.GetService()).AllTestSetups(plugin, null, sessionData, new List<TestConditionBase>());
        }

        /// <summary>Passes each sample of the session to each setup, as the session's grid passes them.</summary>
        public static void Feed(IEnumerable<ITestSetup> setups, Collection<Sample> samples, double sampleRateHz = 10)
        {
            foreach (ITestSetup setup in setups)
            {
                for (int i = 0; i < samples.Count; i++)
                {
                    setup.ProcessData(VBoxType.VBox3i, 0, samples, sampleRateHz, i);
                }
            }
        }
    }
}
