using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// The records read for channels of a session's groups, in time order, each group's records
    /// carrying the values of its channels asked for.
    /// </summary>
    internal class ChannelsDataHelper
    {
        internal ChannelsDataHelper(List<ChannelsRecord> records)
        {
            this.Records = records;
        }

        internal List<ChannelsRecord> Records { get; }
    }
}
