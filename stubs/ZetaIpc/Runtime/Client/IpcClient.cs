// Stands in for ZetaIpc (not served): sends one framed request to 127.0.0.1:port per call and
// waits for the server's answer.
using System.Net;
using System.Net.Sockets;
using ZetaIpc.Runtime.Common;

namespace ZetaIpc.Runtime.Client
{
    public class IpcClient
    {
        private IPAddress address;
        private int port;
        private int timeout;

        /// <param name="port">Server port on this machine.</param>
        /// <param name="timeoutMilliseconds">Send/receive timeout; 0 waits without limit.</param>
        /// <param name="host">Loopback address of the server; null means 127.0.0.1.</param>
        public void Initialize(int port, int timeoutMilliseconds, string host)
        {
            this.address = IpcFrame.Loopback(host);
            this.port = port;
            this.timeout = timeoutMilliseconds;
        }

        public string Send(string request)
        {
            if (address == null)
                throw new System.InvalidOperationException("Initialize must be called before Send.");
            using (var connection = new TcpClient(address.AddressFamily))
            {
                connection.SendTimeout = timeout;
                connection.ReceiveTimeout = timeout;
                connection.Connect(address, port);
                var stream = connection.GetStream();
                IpcFrame.Write(stream, request);
                return IpcFrame.Read(stream);
            }
        }
    }
}
