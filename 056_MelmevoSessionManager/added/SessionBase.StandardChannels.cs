using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
    public abstract partial class SessionBase
    {
        /// <summary>The records of a file or an in-memory session with the standard channels set in the flags.</summary>
        public IEnumerable<ChannelsRecord> GetAllRecords(VBoxChannel standardChannels)
        {
            return GetAllRecords(ToChannelList(standardChannels));
        }
    }
}
