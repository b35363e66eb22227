// Stands in for ZetaIpc (not served): listens on 127.0.0.1:port, reads one framed request per
// connection, raises ReceivedRequest and writes back the handler's Response (null if unhandled).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZetaIpc.Runtime.Common;

namespace ZetaIpc.Runtime.Server
{
    public class IpcServer
    {
        private TcpListener listener;

        public event EventHandler<ReceivedRequestEventArgs> ReceivedRequest;

        /// <summary>Binds the port at once, so a port in use throws here.</summary>
        public void Start(int port)
        {
            if (listener != null)
                throw new InvalidOperationException("Server already started.");
            var l = new TcpListener(IPAddress.Loopback, port);
            l.ExclusiveAddressUse = true;
            l.Start();
            listener = l;
            new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "IpcServer " + port }.Start();
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            l?.Stop();
        }

        private void AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = l.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(connection));
            }
        }

        private void Serve(TcpClient connection)
        {
            using (connection)
            {
                try
                {
                    var stream = connection.GetStream();
                    var args = new ReceivedRequestEventArgs(IpcFrame.Read(stream));
                    ReceivedRequest?.Invoke(this, args);
                    IpcFrame.Write(stream, args.Handled ? args.Response : null);
                }
                catch (Exception)
                {
                    // A broken connection or a failing handler drops that request only; the
                    // client sees the connection close.
                }
            }
        }
    }
}
