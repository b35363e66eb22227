/*
 * Wraps the serial port held in Settings.Port so a WPF view can list, probe, open and close ports
 * through commands and bound properties, and so callers can send bytes and wait for replies. While
 * a port is open, OnDataReceived copies incoming bytes into the locked _receivedData queue and
 * raises DataReceived. WaitChar polls that queue with a DelayTimer until enough bytes arrive, and
 * TxData writes straight to the port. Opening and closing attach and detach the port's event
 * handlers and flush the driver buffers. Listing ports opens each one in check-only mode and then
 * restores the port that was open before.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq.Expressions;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;

using Melmevo.Core;
using Melmevo.Comms.Serial.Properties;

namespace Melmevo.Comms.Serial
{
    public class LowLevelComPort : BasePropertyChanged
    {
        /// <summary>
        /// Sets the preallocated size of both byte arrays, the initial queue capacity and the wrap
        /// point for ReadIndex and WriteIndex: 131072 bytes.
        /// </summary>
        protected const int rxBufferSize = 131072;
        /// <summary>
        /// Holds bytes received but not yet taken by WaitChar. Every enqueue and dequeue happens
        /// under a lock on the queue itself, because SerialPort raises DataReceived on a secondary
        /// thread.
        /// </summary>
        private readonly Queue<byte> _receivedData = new Queue<byte>(LowLevelComPort.rxBufferSize);

        protected byte[] receivedDataTemp = new byte[rxBufferSize];

        /// <summary>
        /// Scratch array that each OnDataReceived call reads the port into before copying the bytes
        /// one by one into the queue.
        /// </summary>
        protected byte[] receivedDataBuffer = new byte[rxBufferSize];

        private ICommand getSerialPorts;
        private ICommand openPort;
        private ICommand closePort;

        /// <summary>
        /// Circular positions within rxBufferSize from which RxCount derives its value; FlushRxTx
        /// resets both to zero.
        /// </summary>
        private int readIndex;
        private int writeIndex;

        /// <summary>
        /// Holds the SerialPort, its name and the ObtainingPortsList flag; every port operation in
        /// this class goes through it.
        /// </summary>
        public PortSettings Settings;

        /// <summary>
        /// Attached by OpenAPort only for a full open, not a check-only one, and detached first
        /// thing in CloseAPort. It reads what the driver reports as available, capped at the array
        /// length, so any excess beyond 131072 bytes stays in the driver buffer for a later read.
        /// </summary>
        protected virtual void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                //Read in any new data
                int dataAvailable = Settings.Port.BytesToRead;

                // Read only what fits in the buffer.
                if (dataAvailable >= receivedDataBuffer.Length)
                {
                    dataAvailable = receivedDataBuffer.Length;
                }

                Settings.Port.Read(receivedDataBuffer, 0, dataAvailable);
                
                for (int i = 0; i < dataAvailable; i++)
                {
                    if (_receivedData.Count == rxBufferSize)
                    {
                        MessageBox.Show("Melmevo.Comms.LowLevel.COMPort.OnDataReceived(): " + Resources.ReceiveBufferFull, Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    lock (_receivedData) _receivedData.Enqueue(receivedDataBuffer[i]);
                }

                {
                    // Raised once per read, after all bytes from that read are queued, with this
                    // instance as sender.
                    if (DataReceived != null)
                    {
                        DataReceived(this, new DataReceivedEventArgs(_receivedData));
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are only shown while the port is still open, so a failure caused by a
                // close that races with this handler stays silent.
                if (IsOpen)
                {
                    MessageBox.Show("Melmevo.Comms.LowLevel.COMPort.OnDataReceived(): " + ex.Message, Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        #region Commands

        #region GetSerialPorts
        bool CanExecuteGetSerialPorts(object param)
        {
            return true;
        }
        private void ExecuteGetSerialPorts(object param)
        {
            // Raising a change for ComPorts makes bound views read it again, and each read of
            // ComPorts probes every port through GetSortedPortsList.
            base.RaisePropertyChanged(() => ComPorts);
        }

        public ICommand GetSerialPorts
        {
            // Commands are created on first get and cached; the setter lets callers replace them.
            get { return getSerialPorts ?? (getSerialPorts = new MelmevoCommand(ExecuteGetSerialPorts, CanExecuteGetSerialPorts)); }
            set { getSerialPorts = value; }
        }
        #endregion

        #region OpenPort
        bool CanExecuteOpenPort(object param)
        {
            // The command parameter must be the port name as a string; any other value keeps the
            // command disabled.
            return param is string;
        }
        private void ExecuteOpenPort(object param)
        {
            Open((string) param);
        }
        
        public ICommand OpenPort
        {
            get { return openPort ?? (openPort = new MelmevoCommand(ExecuteOpenPort, CanExecuteOpenPort)); }
            set { openPort = value; }
        }
        #endregion

        #region ClosePort
        bool CanExecuteClosePort(object param)
        {
            return (IsOpen);
        }
        private void ExecuteClosePort(object param)
        {
            Close();
        }

        public ICommand ClosePort
        {
            get { return closePort ?? (closePort = new MelmevoCommand(ExecuteClosePort, CanExecuteClosePort)); }
            set { closePort = value; }
        }

        #endregion

        #endregion        
      
        #region Methods

        /// <summary>
        /// Returns true when the port was already closed or closed without an exception, and false
        /// if any step threw; the exception itself is dropped.
        /// </summary>
        private bool CloseAPort()
        {
            bool result = true;

            if (IsOpen)
            {
                try
                {
                    // Handlers are removed before closing so that no DataReceived or ErrorReceived
                    // callback runs against a closing port.
                    Settings.Port.DataReceived -= OnDataReceived;
                    Settings.Port.ErrorReceived -= OnErrorReceived;

                    Helper.WaitForPriority();
                    // Discards any pending input once and yields, so the port still closes while
                    // data keeps arriving.
                    if (BytesToRead > 0)
                    {
                        FlushRxTx();
                        Helper.WaitForPriority();
                    }

                    Settings.Port.Close();

                    // During port probing the temporary closes are not reported, so bound views do
                    // not see IsOpen toggle for every port tried.
                    if (!Settings.ObtainingPortsList)
                    {
                        base.RaisePropertyChanged(() => IsOpen);
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// With checkPortOnly true, the port is only opened to test it: there are no message boxes,
        /// no event handlers and no IsOpen notification. Otherwise each failure is shown in a
        /// message box. In both modes, failures return false rather than throwing.
        /// </summary>
        private bool OpenAPort(bool checkPortOnly)
        {
            bool result = true;
            try
            {
                if (IsOpen)
                {
                    CloseAPort();
                }

                if (string.IsNullOrEmpty(Settings.PortName))
                {
                    if(!checkPortOnly)
                        MessageBox.Show("Melmevo.Comms.LowLevel.OpenPort(): " + Resources.PortNameIsNull, Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    result = false;
                }
                else //if the name is not in this list the port may be disconnected
                {
                    bool exists = false;

                    // The stored name must match an entry from SerialPort.GetPortNames exactly;
                    // string == is an ordinal, case-sensitive comparison.
                    foreach (String portName in SerialPort.GetPortNames())
                        if (portName == Settings.PortName)
                        {
                            exists = true;
                            Settings.CheckPortAndSetFields();
                            break;
                        }

                    if (!exists)
                    {
                        result = false;
                        if (!checkPortOnly)
                            MessageBox.Show("Melmevo.Comms.LowLevel.OpenPort(): " + Resources.PortNameDoesNotExist, Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        Settings.Port.Open();
                        if (!checkPortOnly)
                        {
                            Settings.Port.DataReceived += OnDataReceived;
                            Settings.Port.ErrorReceived += OnErrorReceived;
                            base.RaisePropertyChanged(() => IsOpen);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                if (!checkPortOnly)
                    MessageBox.Show("Melmevo.Comms.LowLevel.OpenPort(): " + Resources.UnableToOpenPort + '\r' + '\n' + ex.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Every successful open, check-only ones included, starts with empty driver buffers
            // and both indexes at zero.
            if (result)
            {
                FlushRxTx();
            }

            return result;
        }

        internal void OnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            if (SerialErrorReceived != null)
            {
                SerialErrorReceived(this, e);
            }
        }

        /// <summary>
        /// Keeps ObtainingPortsList set while it runs so that CloseAPort stays quiet, and probes
        /// each port name with a check-only open. It returns one AvailablePort per name, flagged
        /// with the probe result and ordered by name.
        /// </summary>
        private List<AvailablePort> GetSortedPortsList()
        {
            Settings.ObtainingPortsList = true;

            List<AvailablePort> availablePorts = new List<AvailablePort>();

            // Save current port info
            string currentPortName = Settings.PortName;
            bool currentOpenState = IsOpen;
            string[] ports = SerialPort.GetPortNames();
            bool found = false;
            bool tempOpened = true;

            foreach (string port in ports)
            {
                // found records that the previously open port is still present, which decides
                // below whether it can be reopened.
                if (currentOpenState && port == currentPortName)
                {
                    found = true;
                }

                try
                {
                    tempOpened = Open(port, true);
                }
                catch (MelmevoSerialPortException)
                {
                    // If the port is currently opened, it will be listed as available but open will fail
                    if (port != currentPortName)
                    {
                        tempOpened = false;
                    }
                }

                availablePorts.Add(new AvailablePort(port, tempOpened));                    
            }

            if (currentOpenState && found)
            {
                // Reopens in full mode, which reattaches the receive and error handlers that the
                // probing closes removed and raises IsOpen.
                Open(currentPortName, false);
            }
            else
            {
                // The last successfully probed port is still open in check-only mode. Closing it
                // and restoring the saved name leaves the settings naming the same port as before
                // the scan.
                Close();
                Settings.PortName = currentPortName;
            }

            List<string> comPorts = new List<string>();

            foreach (AvailablePort availPort in availablePorts)
            {
                comPorts.Add(availPort.Name);
            }

            // Default string ordering compares character by character, so "COM10" sorts before
            // "COM2".
            comPorts.Sort();

            List<AvailablePort> ports2 = new List<AvailablePort>();

            // Rebuilds the AvailablePort entries in sorted name order by matching each name back
            // to its entry.
            foreach (String aPort in comPorts)
            {
                foreach (AvailablePort aPort2 in availablePorts)
                {
                    if (aPort == aPort2.Name)
                        ports2.Add(aPort2);
                }
            }

            Settings.ObtainingPortsList = false;
            return ports2;
        }

        protected int ReadIndex
        {
            get
            {
                return readIndex;
            }

            set
            {
                // Values at or beyond rxBufferSize wrap to 0, so 131072 becomes 0 while 131071 is
                // kept; each set raises a RxCount change.
                readIndex = value < rxBufferSize ? value : 0;
                base.RaisePropertyChanged(() => RxCount);
            }
        }

        protected int WriteIndex
        {
            get
            {
                return writeIndex;
            }

            set
            {
                writeIndex = value < rxBufferSize ? value : 0;
                base.RaisePropertyChanged(() => RxCount);
            }

        }
        
        /// <summary>
        /// Acts as a one-shot timeout that a loop can poll: on its first Elapsed it disables itself
        /// and sets IsRunning to false.
        /// </summary>
        protected class DelayTimer : System.Timers.Timer
        {

            #region Public Properties

            private bool isRunning;
            public bool IsRunning
            {
                get
                {
                    return isRunning;
                }
                private set
                {
                    isRunning = value;
                }
            }

            #endregion // Public Properties

            #region Constructors

            /// <summary>
            /// Blocks the caller for period ms, calling Helper.WaitForPriority between checks; it
            /// uses a fresh timer, not the instance it is called on.
            /// </summary>
            public void Delay(int period)
            {
                DelayTimer tmr = new DelayTimer(period);
                while (tmr.IsRunning)
                {
                    Helper.WaitForPriority();
                }
            }

            public DelayTimer(int period) : base(period)
            {
                Elapsed += (s, e) =>
                {
                    Enabled = false;
                    IsRunning = false;
                };
                // IsRunning is set before the timer is enabled, so a loop that tests it right
                // after construction cannot see false before the period has passed.
                IsRunning = true;
                Enabled = true;
            }

            #endregion Constructors

            private void DelayTimer_Elapsed(object s, System.Timers.ElapsedEventArgs e)
            {
                Enabled = false;
                IsRunning = false;
            }
        }

        #endregion

        #region Properties

        public bool IsOpen
        {
            get
            {
                return Settings.Port.IsOpen;
            }
        }

        public int RxCount
        {
            get
            {
                // Gives the distance from readIndex forward to writeIndex around the circle. With
                // writeIndex 10 and readIndex 131070, the count is 10 + 131072 − 131070 = 12;
                // equal indexes give 0.
                int rxCount = (writeIndex >= readIndex) ? writeIndex - readIndex
                    : writeIndex + rxBufferSize - readIndex;

                // Reading RxCount also updates the high-water mark, raising a MaxRxCount change
                // whenever a new peak is seen.
                if (rxCount > maxRxCount)
                {
                    MaxRxCount = rxCount;
                }

                return rxCount;
            }
        }
        private int maxRxCount;
        public int MaxRxCount
        {
            get
            {
                return maxRxCount;
            }
            set
            {
                maxRxCount = value;
                base.RaisePropertyChanged(() => MaxRxCount);
            }
        }
        #endregion
        
        #region Events

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public event EventHandler<SerialErrorReceivedEventArgs> SerialErrorReceived;

        #endregion

        public int BytesToRead
        {
            get
            {
                return Settings.Port.BytesToRead;
            }
        }

        /// <summary>
        /// Clears the driver's output and input buffers when the port is open, and always resets
        /// both indexes; bytes already in _receivedData are left in place.
        /// </summary>
        public void FlushRxTx()
        {
            if (IsOpen)
            {
                Settings.Port.DiscardOutBuffer();   //inverse order due to RS232 buffer emptying.
                Settings.Port.DiscardInBuffer();
            }

            ReadIndex = 0;
            WriteIndex = 0;
        }

        /// <summary>
        /// Returns the port name.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Settings.PortName;
        }

        /// <summary>
        /// Read buffer update
        /// <para>Wait for characters to finish or timeout</para>
        /// </summary>
        /// <param name="bytesToRead">Set the number of confirmation number bytes for which to wait.</param>
        /// <param name="data">The data in which to place the bytes in.</param>
        /// <param name="timeOut">The time to wait, in ms, before timing out.</param>
        /// <returns>True if the number of bytes could be read before tiemout.</returns>
        public bool WaitChar(ushort bytesToRead, Queue<byte> data, ushort timeOut)
        {
            bool success = false; //let us be pessimistic !

            DelayTimer timer = new DelayTimer(timeOut);

            // Polls until enough bytes are queued or the timeout elapses, calling
            // Helper.WaitForPriority on each pass.
            while ((_receivedData.Count < bytesToRead) && timer.IsRunning)
            {
                Helper.WaitForPriority();
            }

            timer.Enabled = false;
            timer = null;

            // On success, the caller's queue is cleared and exactly bytesToRead bytes are moved
            // from the front, leaving any extra for the next call. With 6 queued and bytesToRead
            // 4, data gets the first 4 and 2 remain; a bytesToRead of 0 returns true with data
            // empty.
            if (_receivedData.Count >= bytesToRead)
            {
                data.Clear();

                while (data.Count < bytesToRead)
                {
                    lock (_receivedData) data.Enqueue(_receivedData.Dequeue());
                }
                success = true;
            }
            else
            {
                StringBuilder reason = new StringBuilder("Melmevo.Comms.LowLevel.WaitChar()" + ": " + Resources.IncorrectNumberOfBytesReceived + " - (");
                // On timeout, every queued byte is drained into the message as two-digit hex. A
                // partial reply of 3 bytes is shown and discarded, and the method returns false.
                while (_receivedData.Count > 0)
                {
                    lock (_receivedData) reason.Append(String.Format("0x{0:X2} ", _receivedData.Dequeue()));
                }
                reason.Append(')');
                MessageBox.Show(reason.ToString(), Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return (success);

        }

        public bool WaitChar(ushort bytesToRead, Queue<byte> data)
        {
            // Uses a default timeout of 1500 ms.
            return WaitChar(bytesToRead, data, (ushort)1500);
        }

        /// <summary>
        /// Returns true when the write completes. Any failure, a closed port included, is thrown as
        /// a MelmevoSerialPortException that wraps the cause, because the not-open exception raised
        /// inside the try is caught and wrapped again.
        /// </summary>
        public bool TxData(byte[] data)
        {
            bool success = true;
            try
            {
                if (IsOpen)
                {
                    Settings.Port.Write(data, 0, data.Length);
                }
                else
                {
                    success = false;
                    throw new MelmevoSerialPortException("Melmevo.Comms.Serial.TxData(): " + Resources.PortNotOpen);
                }
            }
            catch (Exception ex) 
            {
                success = false;
                throw new MelmevoSerialPortException("Melmevo.Comms.Serial.TxData()", ex);
            }
            return (success);
        }

        public bool TxData(Queue<byte> data)
        {
            return (TxData(data.ToArray()));
        }

        /// <summary>
        /// Name Read-Only property. Get Serial Port Name
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return Settings.PortName;
            }
        }

        public bool Open(string portName, bool checkPortOnly)
        {
            Settings.PortName = portName;
            return OpenAPort(checkPortOnly);
        }

        public bool Open(string portName)
        {
            Settings.PortName = portName;
            return OpenAPort(false);
        }

        public bool Open()
        {
            return OpenAPort(false);
        }

        public bool Close()
        {
            return CloseAPort();
        }

        public List<AvailablePort> GetPortsList()
        {
            return GetSortedPortsList();
        }

        /// <summary>
        /// Each get probes all ports and builds a new collection, so reading it opens and closes
        /// ports; GetSerialPorts triggers a read through a property change.
        /// </summary>
        public ObservableCollection<AvailablePort> ComPorts
        {
            get
            {
                return new ObservableCollection<AvailablePort>(GetPortsList());
            }
        }
        public LowLevelComPort() : this(string.Empty) { }

        public LowLevelComPort(string portName)
        {
            Settings.Initialise();
            Settings.PortName = portName;
            // FlushPort requests from Settings run FlushRxTx, and Settings property changes are
            // routed to PropertyChangedEvent.
            Settings.FlushPort += (s, e) => FlushRxTx();
            Settings.PropertyChanged += PropertyChangedEvent;
        }

        /// <summary>
        /// Relays only PortName, as a change of Name; other Settings changes are ignored here.
        /// </summary>
        private void PropertyChangedEvent(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PortName":
                    base.RaisePropertyChanged(() => Name);
                    break;
            }
        }

    }
}
