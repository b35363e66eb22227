using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>
        /// The data of the online empty session changed (e.g. its vehicle outline was edited on
        /// the map): the plug-in's service is told.
        /// </summary>
        internal void OnlineEmptySessionDataChangedMain(PluginViewModelBase plugin, OnlineEmptySession session)
        {
            this.OnlineEmptySessionDataChanged(plugin, session);
        }

        /// <summary>One of the plug-in's own ribbon commands was pressed (by its key); nothing unless the plug-in's service acts on it.</summary>
        public virtual void OnPressingPluginSpecificCommand(PluginViewModelBase plugin, string commandKey)
        {
        }
    }
}
