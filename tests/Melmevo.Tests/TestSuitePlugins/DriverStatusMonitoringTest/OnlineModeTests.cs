using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Melmevo.Tests.VBOXTestSuite;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.DriverStatusMonitoringTest
{
    /// <summary>
    /// A Driver Status Monitoring test docked in the program (015) as the unit connects and goes
    /// offline: the long test ("DSL") composed from the Plugins folder of the program's output
    /// folder by the host's catalogue, its online mode set as the host's SetOnlineMode sets it for
    /// each docked plug-in. The change reaches the plug-in's service (049's BaseService), which
    /// shows or hides its layout's contexts; a plug-in whose view made no layout keeps them as they
    /// are.
    /// </summary>
    public class OnlineModeTests
    {
        [Fact]
        public void ATestWithNoLayoutGoesOnlineAndBackOffline()
        {
            var container = new CompositionContainer(global::VBOXTestSuite.PluginCatalog.Create(Path.Combine(HostDataFileTests.ProgramFolder(), global::VBOXTestSuite.App.PluginFolderName)));
            var plugin = container.GetExports<PluginViewModelBase, IPluginParameter>().Single(e => e.Metadata.ProductIdentifier == "DSL").Value;

            plugin.IsInOnlineMode = true;
            plugin.IsInOnlineMode = false;

            Assert.False(plugin.IsInOnlineMode);
            Assert.Null(plugin.Layout);
        }
    }
}
