using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    public abstract partial class SessionBase
    {
        /// <summary>
        /// The channels of the session itself followed by the channels added for the test context
        /// <paramref name="contextId"/>.
        /// </summary>
        public List<SessionChannelInfo> GetAllChannelsIncludingContextBasedChannels(string contextId)
        {
            return this.AvailableSessionLevelChannels.Concat(this.GetContextBasedChannels(contextId)).ToList();
        }
    }
}
