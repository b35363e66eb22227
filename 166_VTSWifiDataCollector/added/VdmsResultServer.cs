using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VTSWifiDataCollector
{
    /// <summary>
    /// The server the VDMS units connect to over the WiFi network (a unit is set up with the server's
    /// IP address and port): listens on the address and port of the server settings and hands on
    /// each result that a connected unit sends.
    /// </summary>
    internal sealed class VdmsResultServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Action<string> resultReceived;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public VdmsResultServer(IPAddress address, int port, Action<string> resultReceived)
        {
            this.listener = new TcpListener(address, port);
            this.resultReceived = resultReceived;
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.listener.Stop();
            lock (this.clients)
            {
                foreach (var client in this.clients.ToArray())
                {
                    client.Close();
                }
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    // Stopped before it was first waited on.
                    return;
                }

                lock (this.clients)
                {
                    this.clients.Add(client);
                }

                new Thread(() => this.Receive(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Reads the unit's results one after another until it disconnects; a result cut off by the disconnection is dropped.</summary>
        private void Receive(TcpClient client)
        {
            var received = new StringBuilder();
            var buffer = new char[1024];
            try
            {
                using (var reader = new StreamReader(client.GetStream(), VdmsProtocol.ResultEncoding))
                {
                    int count;
                    while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received.Append(buffer, 0, count);
                        var text = received.ToString();
                        int end;
                        while ((end = text.IndexOf(VdmsProtocol.ResultTerminator, StringComparison.Ordinal)) >= 0)
                        {
                            this.resultReceived(text.Substring(0, end));
                            text = text.Substring(end + VdmsProtocol.ResultTerminator.Length);
                        }

                        received.Clear().Append(text);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (this.clients)
                {
                    this.clients.Remove(client);
                }

                client.Close();
            }
        }
    }
}
