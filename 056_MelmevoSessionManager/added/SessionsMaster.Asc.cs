using System.Linq;

namespace Melmevo.SessionManager
{
    public partial class SessionsMaster
    {
        /// <summary>True when every VBB session of the host that has CAN (ASC) files mapped has them loaded.</summary>
        public bool HasAllAscFilesLoaded(string hostid)
        {
            return this.GetSessions(hostid).OfType<VbbSession>().All(c => c.AscMapping == null || c.AscMapping.IsFilesLoaded);
        }
    }
}
