using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>The data of the plug-in's sessions, by session key (see PluginViewModelBase.GetSessionDataList).</summary>
        protected Dictionary<string, T> GetSessionDataList<T>(PluginViewModelBase plugin) where T : SessionDataBase
        {
            return plugin.GetSessionDataList<T>();
        }
    }
}
