/*
 * Abstract plugin manager. MEF fills Plugins with every exported IPlugin, and by default all of
 * them are reported as enabled. Subclasses supply the enabled and expanded record/replay lists,
 * the enable/disable and expand/collapse operations, and replay start/stop notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Melmevo.LabSat.Library;

namespace Melmevo.LabSat.Plugins
{
    /// <summary>
    /// Base class for plugin managers holding the discovered plugins.
    /// </summary>
    public abstract class PluginManagerBase : IPluginManager, IDisposable
    {
        /// <summary>
        /// Returns the whole imported list unless a subclass overrides it, so nothing is filtered
        /// out here.
        /// </summary>
        public virtual IEnumerable<IPlugin> EnabledPlugins
        {
            get
            {
                return this.Plugins;
            }
        }

        public virtual ILabSat LabSat { get; set; }

        [ImportMany]
        public virtual IEnumerable<IPlugin> Plugins { get; set; }

        public abstract IEnumerable<object> EnabledRecordPlugins { get; }

        public abstract IEnumerable<object> ExpandedRecordPlugins { get; }

        public abstract IEnumerable<object> EnabledReplayPlugins { get; }

        public abstract IEnumerable<object> ExpandedReplayPlugins { get; }

        public abstract void DisablePlugin(IPlugin plugin);

        public abstract void EnablePlugin(IPlugin plugin);

        /// <summary>
        /// Disposes each imported plugin that implements IDisposable and skips the rest. Plugins
        /// must be non-null by this point, otherwise the foreach throws.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var plugin in this.Plugins)
            {
                var disposable = plugin as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        public abstract void ExpandReplayPlugin(IPlugin plugin);

        public abstract void CollapseReplayPlugin(IPlugin plugin);

        public abstract void ExpandRecordPlugin(IPlugin plugin);

        public abstract void CollapseRecordPlugin(IPlugin plugin);

        public abstract void NotifyStartReplay();

        public abstract void NotifyStopReplay();
    }
}
