/*
 * Joins a multicast group on each network interface that is up, is not loopback, supports
 * multicast and has an IPv4 unicast address, and appends each received datagram to the inherited
 * shared byte buffer. The constructor starts the listener setup and the inherited
 * ProcessMessagesInQueue as background tasks. QueueUdpMessages starts one StartNewUdpClient per
 * matching interface and awaits them all. Every listener writes to the same buffer, offset and
 * lock, so several adapters can append concurrently. A listener ends when disposedValue becomes
 * true, or on an exception, which is logged and rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.Gnss.Receiver.Client
{
    public class UdpMessageClient : MessageClientBase, IDisposable
    {
        private IPEndPoint multicastEndPoint;
        protected bool SkipProcessingMessages;
        protected long TotalBytesReceived
        {
            get;
            private set;
        }

        public UdpMessageClient(ILogger logger, IPEndPoint multicastEndPoint) : base(logger)
        {
            // The endpoint supplies both the multicast group address and the port every listener
            // binds to.
            this.multicastEndPoint = multicastEndPoint;
            Console.WriteLine($"\nipAddress: {this.multicastEndPoint.Address}\nmulticastPort: {this.multicastEndPoint.Port}\n");
            Task.Run(QueueUdpMessages);
            Task.Run(ProcessMessagesInQueue);
        }

        /// <summary>
        /// Listen out for data on the live UDP stream
        /// </summary>
        private async void QueueUdpMessages()
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = $"{GetType()}_QueueMessages";
            Console.WriteLine("QueueUDPMessages");
            // Besides the operational checks, an interface must already list at least one
            // multicast address to be used.
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.SupportsMulticast && x.GetIPProperties().MulticastAddresses.Any()).ToArray();
            var networkInterfaceTasks = new List<Task>();
            Logger.LogInformation("Found {NetworkInterfacesLength} network interfaces. Creating listeners for each", networkInterfaces.Length);
            foreach (var networkInterface in networkInterfaces)
            {
                networkInterfaceTasks.Add(StartNewUdpClient(networkInterface));
            }
            // Listeners that return early, such as those on interfaces without IPv4, complete at
            // once and do not hold up this wait.
            await Task.WhenAll(networkInterfaceTasks);
        }

        private async Task StartNewUdpClient(NetworkInterface networkInterface)
        {
            try
            {
                Logger.LogInformation("attempt to establish UdpClient for network interface: {NetworkInterfaceName} (physical address {PhysicalAddress})", networkInterface.Name, networkInterface.GetPhysicalAddress().ToString());
                using UdpClient client = new UdpClient();
                // The first IPv4 unicast address chooses the adapter the group is joined on;
                // IPv6-only interfaces give null.
                IPAddress? localAddress = networkInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
                if (localAddress == null)
                {
                    return; //wifi adapter without a valid network connection will not have a host IP and therefor not be needed
                }
                Logger.LogInformation("{NetworkInterfaceName} local address found {LocalAddress}", networkInterface.Name, localAddress.ToString());
                // Address reuse with non-exclusive use lets every per-interface client bind the
                // same port on IPAddress.Any without a bind conflict.
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                client.ExclusiveAddressUse = false;
                IPEndPoint multicastOnAnyAddress = new IPEndPoint(IPAddress.Any, multicastEndPoint.Port);

                // Binding first, then joining ties group membership to this adapter's local address.
                client.Client.Bind(multicastOnAnyAddress);
                client.JoinMulticastGroup(multicastEndPoint.Address, localAddress);
                using Socket socket = client.Client;

                var buffer = new byte[17520000];
                while (!disposedValue)
                {
                    // Each receive fills the buffer from index 0, and bytesReceived is that
                    // datagram's length.
                    var bytesReceived = await socket.ReceiveAsync(buffer);
                    TotalBytesReceived += bytesReceived;
                    if (SkipProcessingMessages)
                    {
                        // In skip mode the datagram is counted but not queued, and one more
                        // datagram is read with Receive before the loop continues.
                        client.Receive(ref multicastEndPoint);
                        continue;
                    }

                    // This retries until the datagram fits. For example, with a buffer length of
                    // 1000, BytesInBuffer at 900 and a 150-byte datagram, 1050 > 1000, so it
                    // releases the lock, waits and tries again.
                    while (true)
                    {
                        // BytesInBuffer is checked and updated under the shared lock, so concurrent per-adapter
                        // listeners and the consumer never interleave their offsets.
                        lock (BytesReceivedBufferLock)
                        {
                            if (BytesInBuffer + bytesReceived <= BytesReceivedBuffer.Length)
                            {
                                buffer.Take(bytesReceived)
                                          .ToList()
                                          .CopyTo(0, BytesReceivedBuffer, BytesInBuffer, bytesReceived);
                                BytesInBuffer += bytesReceived;
                                break;
                            }
                        }
                        // The delay happens outside the lock, because C# does not allow await
                        // inside a lock block, and it does not block a thread while the buffer is
                        // full.
                        await Task.Delay(20);
                    }
                }
                // Leaving the group is reached only when the loop ends through disposal, not on an
                // exception.
                client.DropMulticastGroup(multicastEndPoint.Address);
                Logger.LogInformation("Closing UdpClient for network interface: {NetworkInterfaceName} (physical address {PhysicalAddress})", networkInterface.Name, networkInterface.GetPhysicalAddress().ToString());
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "exception starting udp client with network interface: {NetworkInterface} (physical address {PhysicalAddress})", networkInterface.Name, networkInterface.GetPhysicalAddress().ToString());
                // Rethrowing faults this listener's task after the interface details are logged.
                throw;
            }
        }
    }
}
