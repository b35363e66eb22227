using Melmevo.Gnss.Receiver.Common.ServerMessages;

namespace Melmevo.Gnss.Receiver.Common.EventArgs
{
    /// <summary>
    /// The server reported what it holds.
    /// </summary>
    public class ServerCacheInfoEventArgs : System.EventArgs
    {
        public ServerCacheInfoEventArgs(ServerCacheInfoMessage serverCacheInfoMessage) => ServerCacheInfoMessage = serverCacheInfoMessage;

        public ServerCacheInfoMessage ServerCacheInfoMessage { get; }
    }
}
