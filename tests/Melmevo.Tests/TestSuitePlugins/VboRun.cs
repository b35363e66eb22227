using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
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
    }
}
