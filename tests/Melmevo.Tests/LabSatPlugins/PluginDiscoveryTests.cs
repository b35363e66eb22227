using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using LabSat.Plugins.Turntable.Dummy;
using LabSat.Plugins.Turntable.Dummy.ViewModels;
using Melmevo.LabSat.Plugins;
using Xunit;

namespace Melmevo.Tests.LabSatPlugins
{
    public class PluginDiscoveryTests
    {
        /// <summary>The host's side, as the LabSat program (not in the tree) would keep it: a list of enabled plug-ins.</summary>
        private class Host : PluginManagerBase
        {
            private readonly List<IPlugin> enabled = new List<IPlugin>();

            public override IEnumerable<IPlugin> EnabledPlugins { get { return enabled; } }
            public override IEnumerable<object> EnabledRecordPlugins { get { return enabled.Where(p => p.SupportsRecord).Select(p => p.Record); } }
            public override IEnumerable<object> ExpandedRecordPlugins { get { return new object[0]; } }
            public override IEnumerable<object> EnabledReplayPlugins { get { return enabled.Where(p => p.SupportsReplay).Select(p => p.Replay); } }
            public override IEnumerable<object> ExpandedReplayPlugins { get { return new object[0]; } }
            public override void EnablePlugin(IPlugin plugin) { enabled.Add(plugin); }
            public override void DisablePlugin(IPlugin plugin) { enabled.Remove(plugin); }
            public override void ExpandReplayPlugin(IPlugin plugin) { }
            public override void CollapseReplayPlugin(IPlugin plugin) { }
            public override void ExpandRecordPlugin(IPlugin plugin) { }
            public override void CollapseRecordPlugin(IPlugin plugin) { }
            public override void NotifyStartReplay() { }
            public override void NotifyStopReplay() { }
        }

        [Fact]
        public void Host_FindsTheTurntablePluginThroughMefAndEnablesIt()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(TurntableControlPlugin), typeof(TurntableControlPluginSettingsViewModel)));
            var host = new Host();
            container.ComposeExportedValue<IPluginManager>(host);
            container.SatisfyImportsOnce(host);

            var plugin = host.Plugins.Single();
            Assert.Equal("Turntable Control", plugin.Name);
            Assert.IsType<TurntableControlPluginSettingsViewModel>(plugin.Settings);
            Assert.False(plugin.Enabled);

            plugin.Enabled = true;

            Assert.Same(plugin, host.EnabledPlugins.Single());
            Assert.True(plugin.Enabled);
        }
    }
}
