using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    public partial class ChannelsRecord
    {
        /// <summary>
        /// One record decoded from a session's file (or from the values stored from its last read):
        /// the values of the channels asked for at the record's time.
        /// </summary>
        public class ChannelRecord : ChannelsRecord
        {
            internal ChannelRecord((ChannelGroupPositionPointer, double, List<SessionChannelInfo>, List<double>) val, VbbSession session) : base(val, session)
            {
            }
        }
    }
}
