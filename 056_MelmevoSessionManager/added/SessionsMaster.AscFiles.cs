using System.Linq;

namespace Melmevo.SessionManager
{
    public partial class SessionsMaster
    {
        /// <summary>
        /// True when every ASC (CAN log) channel of the host's sessions has had its values read in; a
        /// host with no ASC channels counts as loaded.
        /// </summary>
        public bool HasAllAscFilesLoaded(string hostid)
        {
            return this.GetSessions(hostid).All(s => s.AllAvailableChannels == null || s.AllAvailableChannels.Where(c => c.IsVbbAscChannel).All(c => c.IsVbbAscChannelLoaded));
        }
    }
}
