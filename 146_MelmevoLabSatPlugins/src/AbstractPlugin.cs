/*
 * Implements the state and behaviour that every plugin shares. Subclasses set the descriptive
 * flags (name, settings, record and replay support, record and replay objects) through protected
 * setters. The enabled and expanded states are not stored here: the getters ask the imported
 * plugin manager each time, and the setters pass the change to the manager and then raise
 * PropertyChanged so bound views refresh. PluginManager must be imported before Enabled,
 * RecordExpanded, ReplayExpanded, Enable or Disable is used, because each of them dereferences it.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace Melmevo.LabSat.Plugins
{
    /// <summary>
    /// Base class for plugins, holding the common plugin state and
    /// delegating enabling and expanding to the plugin manager.
    /// </summary>
    public abstract class AbstractPlugin : IPlugin, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual bool Enabled
        {
            get
            {
                // Membership is read on every call, so the value reflects changes made directly
                // through the manager, although no PropertyChanged event is raised for those.
                return PluginManager.EnabledPlugins.Contains((IPlugin)this);
            }

            set
            {
                if (value)
                {
                    PluginManager.EnablePlugin(this);
                }
                else
                {
                    PluginManager.DisablePlugin(this);
                }

                // The event is raised after the manager call in both branches, even when the
                // plugin was already in the requested state.
                OnPropertyChanged(new PropertyChangedEventArgs("Enabled"));
            }
        }

        public bool HasSettings { get; protected set; }

        public string Name { get; protected set; }

        [Import]
        public virtual IPluginManager PluginManager { get; set; }

        public object Record { get; protected set; }

        public bool RecordExpanded
        {
            get
            {
                // The cast makes Contains compare against the manager's IEnumerable<object> list.
                return PluginManager.ExpandedRecordPlugins.Contains((object)this);
            }

            set
            {
                if (value)
                {
                    PluginManager.ExpandRecordPlugin(this);
                }
                else
                {
                    PluginManager.CollapseRecordPlugin(this);
                }

                OnPropertyChanged(new PropertyChangedEventArgs("RecordExpanded"));
            }
        }

        public object Replay { get; protected set; }

        public bool ReplayExpanded
        {
            get
            {
                return PluginManager.ExpandedReplayPlugins.Contains((object)this);
            }

            set
            {
                if (value)
                {
                    PluginManager.ExpandReplayPlugin(this);
                }
                else
                {
                    PluginManager.CollapseReplayPlugin(this);
                }

                OnPropertyChanged(new PropertyChangedEventArgs("ReplayExpanded"));
            }
        }

        public object Settings { get; protected set; }

        public bool SupportsRecord { get; protected set; }

        public bool SupportsReplay { get; protected set; }

        public string Version
        {
            get
            {
                var info = FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
                return string.Format("{0}.{1}.{2}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
            }
        }

        /// <summary>
        /// Unlike the Enabled setter, this method does not raise PropertyChanged.
        /// </summary>
        public virtual void Disable()
        {
            PluginManager.DisablePlugin(this);
        }

        public virtual void Enable()
        {
            PluginManager.EnablePlugin(this);
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot lead to invoking null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
