using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Melmevo.Gnss.Receiver.Client
{
    /// <summary>
    /// Socket.ReceiveAsync(buffer) of newer .NET, which .NET Framework lacks.
    /// </summary>
    internal static class SocketExtensions
    {
        public static Task<int> ReceiveAsync(this Socket socket, byte[] buffer) => socket.ReceiveAsync(new ArraySegment<byte>(buffer), SocketFlags.None);
    }
}
