using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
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
