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
    }
}
