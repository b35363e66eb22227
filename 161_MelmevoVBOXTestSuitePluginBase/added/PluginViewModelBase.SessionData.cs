using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>
        /// The data of the plug-in's sessions that are of the plug-in's session data class, by
        /// session key (the sessions a report header lists).
        /// </summary>
        public Dictionary<string, T> GetSessionDataList<T>() where T : SessionDataBase
        {
            return SessionsList.Where(c => c.SessionData is T).ToDictionary(c => c.SessionKey, c => (T)c.SessionData);
        }
    }
}
