/*
 * Drives a CAN-to-USB adapter over a serial port with short commands ending in a carriage return.
 * The constructor opens the port. SetupAndStartCANOutput sends the bit-rate and open commands and
 * starts forwarding received text through NewData, with the characters as the event sender.
 * StopCAN sends the close command and stops forwarding. GetSerialNumber calls StopCAN first, so
 * output must be started again afterwards.
 */
using System;
using System.IO.Ports;

namespace Melmevo.VBOX.CANReader
{
    /// <summary>
    /// The numeric value is the digit sent after 'S': _500Kbit is 6, giving S6 followed by a
    /// carriage return.
    /// </summary>
    public enum CANUSBBitRate
    {
        _10Kbit = 0,
        _20Kbit,
        _50Kbit ,
        _100Kbit ,
        _125Kbit ,
        _250Kbit ,
        _500Kbit ,
        _800Kbit ,
        _1Mbit
    }

    public class CANUSBDevice : IDisposable
    {
        public event EventHandler NewData;
        private bool disposedValue = false;
        private bool serialIsSubscribed;

        /// <summary>
        /// Opens the port at once; errors from Open reach the caller.
        /// </summary>
        public CANUSBDevice(string portName, int serialPortBaudRate = 115200)
        {
            serialport.PortName = portName;
            serialport.BaudRate = serialPortBaudRate;
            if (!serialport.IsOpen)
                serialport.Open();
        }

        /// <summary>
        /// Initialised before the constructor body runs, so it already exists when the port name is
        /// set.
        /// </summary>
        private SerialPort serialport = new SerialPort();

        public CANUSBDevice SetupAndStartCANOutput(CANUSBBitRate CANBitRate = CANUSBBitRate._500Kbit)
        {
            try
            {
                if (serialport.IsOpen)
                {
                    serialport.Write($"S{(int)CANBitRate}\r");
                    serialport.Write("O\r");
                    // Events are subscribed only when the port is open, and a second call adds no
                    // further handler.
                    SubscribeSerialEvents();
                }

                return this;
            }
            catch (UnauthorizedAccessException e)
            {
                throw e;
            }
        }

        public void StopCAN()
        {
            if (!serialport.IsOpen) return;
            serialport.Write("C\r");
            UnSubscribeSerialEvents();
        }

        private void SubscribeSerialEvents()
        {
            if (serialIsSubscribed)
                return;
            serialport.DataReceived += Serialport_DataReceived;
            serialIsSubscribed = true;
        }

        private void UnSubscribeSerialEvents()
        {
            if (!serialIsSubscribed)
                return;
            serialport.DataReceived -= Serialport_DataReceived;
            serialIsSubscribed = false;
        }

        /// <summary>
        /// Stops output, discards pending input, sends N and returns whatever arrived within 10 ms,
        /// with bell and carriage-return characters removed.
        /// </summary>
        public string GetSerialNumber()
        {
            StopCAN();
            System.Threading.Thread.Sleep(10);
            serialport.ReadExisting();
            serialport.Write("N\r");
            System.Threading.Thread.Sleep(10);
            return serialport.ReadExisting().Replace("\a", "").Replace("\r", "");
        }

        /// <summary>
        /// Timeouts from ReadExisting are ignored.
        /// </summary>
        private void Serialport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (NewData != null)
                    NewData.Invoke(serialport.ReadExisting().ToCharArray(), EventArgs.Empty);
            }
            catch (TimeoutException)
            {
            }
        }

        public void Close()
        {
            if (serialport.IsOpen)
                serialport.Close();
        }

        #region IDisposable Support

        /// <summary>
        /// Closes and disposes the port only on the first call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Close();
                    serialport.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
