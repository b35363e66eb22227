using System;
using System.ComponentModel;
using System.IO.Ports;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// The serial port of a <see cref="LowLevelComPort"/> and its line settings (8N1, no handshake).
    /// </summary>
    public struct PortSettings
    {
        private string portName;

        public SerialPort Port;

        public SerialBaudRate BaudRate;

        /// <summary>
        /// Set while the ports are being test-opened for a list.
        /// </summary>
        public bool ObtainingPortsList;

        public event EventHandler FlushPort;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Initialise()
        {
            Port = new SerialPort { DataBits = 8, Parity = Parity.None, StopBits = StopBits.One, Handshake = Handshake.None };
            BaudRate = SerialBaudRate.br115200;
            ObtainingPortsList = false;
        }

        public string PortName
        {
            get => portName;
            set
            {
                if (portName != value)
                {
                    portName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PortName)));
                }
            }
        }

        /// <summary>
        /// Puts the name and baud rate on the closed port before it opens, then asks for a flush.
        /// </summary>
        public void CheckPortAndSetFields()
        {
            if (!Port.IsOpen)
            {
                Port.PortName = PortName;
                if (BaudRate != SerialBaudRate.brUser)
                {
                    Port.BaudRate = (int)BaudRate;
                }
            }
            FlushPort?.Invoke(this, EventArgs.Empty);
        }
    }
}
