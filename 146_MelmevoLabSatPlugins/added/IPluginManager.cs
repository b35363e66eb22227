using System.Collections.Generic;

namespace Melmevo.LabSat.Plugins
{
    /// <summary>
    /// The host's list of plug-ins and of those enabled and expanded, imported by each plug-in.
    /// </summary>
    public interface IPluginManager
    {
        ILabSat LabSat { get; set; }

        IEnumerable<IPlugin> Plugins { get; }

        IEnumerable<IPlugin> EnabledPlugins { get; }

        IEnumerable<object> EnabledRecordPlugins { get; }

        IEnumerable<object> ExpandedRecordPlugins { get; }

        IEnumerable<object> EnabledReplayPlugins { get; }

        IEnumerable<object> ExpandedReplayPlugins { get; }

        void EnablePlugin(IPlugin plugin);

        void DisablePlugin(IPlugin plugin);

        void ExpandRecordPlugin(IPlugin plugin);

        void CollapseRecordPlugin(IPlugin plugin);

        void ExpandReplayPlugin(IPlugin plugin);

        void CollapseReplayPlugin(IPlugin plugin);

        void NotifyStartReplay();

        void NotifyStopReplay();
    }
}
