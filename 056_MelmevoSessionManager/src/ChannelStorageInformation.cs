/*
 * Groups a channel's two identifiers with its name, units and whether it is calculated.
 */
using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
    public struct ChannelStorageInformation
    {
        public VBoxChannel Channel;
        public VBoxChannel2 Channel2;
        public string ChannelName;
        public string Units;
        public bool IsCalculated;
    }
}
