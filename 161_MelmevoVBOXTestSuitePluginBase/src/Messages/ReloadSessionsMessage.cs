using System.Collections.Generic;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Message to reload sessions
    /// </summary>
    public class ReloadSessionsMessage
    {
        /// <summary>
        /// Get or sets the records to be read againg  
        /// this list contain records key 
        /// </summary>
        public List<string> SessionKeysToReload { get; set; }

        /// <summary>
        /// Gets or sets the host Id to indicates which plugin is requesting reload
        /// </summary>
        public string HostId { get; set; }
    }
}
