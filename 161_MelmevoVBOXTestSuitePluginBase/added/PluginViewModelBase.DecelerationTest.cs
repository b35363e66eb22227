using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>
        /// The plug-in's data of each session it holds, by session key (a report header's
        /// session data collection): the sessions whose data is of the plug-in's session data type.
        /// </summary>
        public Dictionary<string, T> GetSessionDataList<T>() where T : SessionDataBase
        {
            return this.SessionInfoList
                .Where(s => s.SessionKey != null && s.SessionData is T)
                .GroupBy(s => s.SessionKey)
                .ToDictionary(g => g.Key, g => (T)g.First().SessionData);
        }
    }
}
