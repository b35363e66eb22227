using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>
        /// The plug-in's data of each session it holds, by session key (for its report header).
        /// </summary>
        protected static Dictionary<string, T> GetSessionDataList<T>(PluginViewModelBase plugin) where T : SessionDataBase
        {
            return plugin.GetSessionDataList<T>();
        }
    }
}
