/*
 * Holds a port name, a display name and a baud rate, and builds a configured SerialPort from them.
 * BaudRate starts at 230400 and can be changed before GetSerialPort is called; each call returns a
 * new, unopened SerialPort using the current baud rate with 8 data bits, two stop bits, no parity
 * and no handshake.
 */
using System.IO.Ports;

using Melmevo.SatGen.Core;
using Melmevo.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Port view model.
    /// </summary>
    public class PortViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for <see cref="BaudRate"/>.
        /// </summary>
        private int baudRate;

        private readonly string comPort;
        private readonly string name;

        public int BaudRate
        {
            get => baudRate;
            set => baudRate = value;
        }
        public string ComPort => comPort;

        public string Name => name;

        public PortViewModel(string comPort , string name)
        {
            baudRate = 230400;
            this.comPort = comPort;
            this.name = name;
        }

        public SerialPort GetSerialPort()
        {
            // With a ReceivedBytesThreshold of 2, the DataReceived event waits until at least two
            // bytes are buffered; the read buffer holds 65536 bytes.
            return new SerialPort
            {
                PortName = ComPort,
                BaudRate = BaudRate,
                DataBits = 8,
                StopBits = StopBits.Two,
                Parity = Parity.None,
                DtrEnable = false,
                Handshake = Handshake.None,
                ReceivedBytesThreshold = 2, // Threshold
                ReadBufferSize = 65536
            };
        }
    }
}
