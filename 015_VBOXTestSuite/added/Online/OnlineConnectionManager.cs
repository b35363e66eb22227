namespace VBOXTestSuite.Online
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using CommunityToolkit.Mvvm.Messaging;
    using Melmevo.Comms.Serial;
    using Melmevo.Comms.Serial.ComPort;
    using Melmevo.Comms.Serial.FluentApi;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase.Messages;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

    /// <summary>
    /// The host's connection to a VBOX unit: the serial ports offered (and the remote server entry),
    /// the port in use, the raw communications log, the channels the unit sends over serial
    /// (<see cref="LoggedChannelsManager"/>) and the online session of the connected unit, whose
    /// records the <see cref="Distributor"/> passes to the active plug-ins.
    /// A connection opens the port, makes the channel manager from the unit's logged channels
    /// (131's <c>LoggedChannelsReadWrite</c>) on a task, and back on the UI thread makes the
    /// unit's sessions from them (<see cref="OnlineUnitSessions"/>), whose online session then takes
    /// the records of the unit's serial stream.
    /// </summary>
    public class OnlineConnectionManager : BasePropertyChanged, IDisposable
    {
        private readonly HostWindowViewModel host;
        private readonly ComPort comPort = new ComPort();
        private readonly object rawLogLock = new object();
        private Port activePort;
        private FileStream rawCommsLog;
        private string rawCommsLogFile;
        private bool connectionBroken;
        private List<CanFullSignal> expectedCanSignals;
        private readonly HashSet<string> uniqueCanIds = new HashSet<string>();
        private OnlineUnitSessions unitSessions;

        public OnlineConnectionManager(HostWindowViewModel host)
        {
            this.host = host;
            this.Distributor = new SessionRecordsDistributor();
            this.ConnectOnlineCommand = new MelmevoCommand(p => this.ConnectOnline(p as Port), p => p is Port port && port.IsAvailable && !port.IsBusy);
            this.comPort.DataReceived += this.ComPortDataReceived;
        }

        /// <summary>Passes the records of the online session to the plug-ins.</summary>
        public SessionRecordsDistributor Distributor { get; }

        /// <summary>The serial ports found and the remote server entry.</summary>
        public ObservableCollection<object> Ports { get; } = new ObservableCollection<object>();

        /// <summary>The port the host is connected through; null when offline.</summary>
        public Port ActivePort
        {
            get => this.activePort;
            private set
            {
                if (this.activePort != null)
                {
                    this.activePort.Active = false;
                }

                this.activePort = value;
                if (value != null)
                {
                    value.Active = true;
                }

                this.OnPropertyChanged(nameof(this.ActivePort));
                this.OnPropertyChanged(nameof(this.ActivePortDescription));
            }
        }

        public string ActivePortDescription => this.activePort?.PortName ?? string.Empty;

        /// <summary>Connects to the unit on the port given as the parameter.</summary>
        public ICommand ConnectOnlineCommand { get; }

        /// <summary>True when the connection expects CAN data rather than the unit's serial channels.</summary>
        public bool CanConnectionMode { get; set; }

        /// <summary>When set before connecting, the raw communications are logged to this file.</summary>
        public string TargetCommsLogFile { get; set; }

        /// <summary>The session of the unit just connected; null until the unit's channels are known.</summary>
        public OnlineSession JustConnectedOnlineSession { get; set; }

        /// <summary>True while the port of a connection attempt or connection is open.</summary>
        public bool JustConnectedOnline { get; private set; }

        public LoggedChannelsManager ChannelsOverSerialManager { get; private set; }

        /// <summary>How the last connection attempt ended.</summary>
        public OnlineConnectionAttemptStatus LastOnlineConnectionAttemptStatus { get; private set; }

        public bool IsLoggingRawComms => this.rawCommsLog != null;

        public bool IsOnlineConnectionBroken => this.connectionBroken;

        /// <summary>True when the open port stopped answering (the port vanished or failed).</summary>
        public bool IsOnlineConnectionBroken2 => this.connectionBroken;

        /// <summary>Lists the serial ports again, keeping the remote server entry last.</summary>
        public void RefreshComPorts()
        {
            var found = this.comPort.GetPortsList();
            foreach (var gone in this.Ports.OfType<Port>().Where(p => !p.RemotePort && !p.Active && found.All(f => f.Name != p.PortNumber)).ToList())
            {
                this.Ports.Remove(gone);
            }

            foreach (var port in found.Where(f => this.Ports.OfType<Port>().All(p => p.PortNumber != f.Name)))
            {
                this.Ports.Insert(this.Ports.OfType<Port>().Count(p => !p.RemotePort), new Port(port));
            }

            if (!this.Ports.OfType<Port>().Any(p => p.RemotePort))
            {
                this.Ports.Add(new Port(true));
            }
        }

        public void Initialise()
        {
            this.RefreshComPorts();
        }

        /// <summary>
        /// Looks for the active port among the system's ports: a port that vanished marks the
        /// connection broken; with <paramref name="refreshList"/> the list is read again too.
        /// </summary>
        public void DoComPortDisconnectionReconnectionCheck(bool refreshList)
        {
            if (refreshList)
            {
                this.RefreshComPorts();
            }

            if (this.activePort != null && !this.activePort.RemotePort)
            {
                bool broken = !this.comPort.IsOpen;
                if (broken != this.connectionBroken)
                {
                    this.connectionBroken = broken;
                    this.OnPropertyChanged(nameof(this.IsOnlineConnectionBroken));
                    WeakReferenceMessenger.Default.Send(new OnlineConnectionBrokenMessage { Broken = broken });
                }
            }
        }

        private void ConnectOnline(Port port)
        {
            if (port == null || port.RemotePort)
            {
                return;
            }

            this.CloseActivePort();
            this.LastOnlineConnectionAttemptStatus = OnlineConnectionAttemptStatus.None;
            if (!this.comPort.Open(port.PortNumber, false))
            {
                this.LastOnlineConnectionAttemptStatus = OnlineConnectionAttemptStatus.ComPortNotReady;
                return;
            }

            this.ActivePort = port;
            this.host.IsOnline = true;
            this.JustConnectedOnline = true;
            this.connectionBroken = false;
            if (!string.IsNullOrEmpty(this.TargetCommsLogFile))
            {
                this.StartRawCommsLog(this.TargetCommsLogFile);
            }

            // The channel manager waits on its thread until the unit gives its logged channels.
            var api = this.comPort.Api;
            var loggedChannels = new LoggedChannelsReadWrite(api);
            Task.Run(() => new LoggedChannelsManager(new ApiProtocol(api), loggedChannels, loggedChannels, this.host))
                .ContinueWith(t => Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() => this.UnitChannelsKnown(t.Result, port))),
                    TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Makes the sessions of the unit on the port from its channels and hands them to the host:
        /// the connection's empty session becomes <see cref="JustConnectedOnlineSession"/>, the
        /// online session goes to the <see cref="Distributor"/> and takes the unit's stream from now.
        /// </summary>
        private void UnitChannelsKnown(LoggedChannelsManager channels, Port port)
        {
            if (this.activePort != port)
            {
                // The port was closed (or another opened) while the unit's channels were read.
                channels.Dispose();
                return;
            }

            this.ChannelsOverSerialManager = channels;
            var sessions = new OnlineUnitSessions(this.host.HostId, channels, port.PortName);
            SessionsMaster.Instance.AddSession(sessions.Connection);
            this.host.SessionInitiated(sessions.Connection);
            SessionsMaster.Instance.AddSession(sessions.Session);
            this.host.SessionInitiated(sessions.Session);
            this.unitSessions = sessions;
            this.LastOnlineConnectionAttemptStatus = OnlineConnectionAttemptStatus.Success;

            // The channels the plug-ins need for the unit's session are put on serial.
            channels.RefreshChannelLoggings();
        }

        /// <summary>Closes the port in use and ends the online session's connection.</summary>
        public void CloseActivePort()
        {
            this.unitSessions = null;
            this.ChannelsOverSerialManager?.Dispose();
            this.ChannelsOverSerialManager = null;
            if (this.comPort.IsOpen)
            {
                this.comPort.Close();
            }

            this.StopRawCommsLogAndSave();
            this.JustConnectedOnline = false;
            this.JustConnectedOnlineSession = null;
            this.ActivePort = null;
        }

        /// <summary>Tells the connected unit to restart its GNSS engine from cold.</summary>
        public void ColdStartActivePort()
        {
            if (this.comPort.IsOpen)
            {
                this.comPort.ColdStart_StandardProtocol();
            }
        }

        public bool SendBytesToActivePort(byte[] command)
        {
            return this.comPort.IsOpen && this.comPort.TxData(command);
        }

        /// <summary>Asks the unit to stop sending the channels over serial.</summary>
        public void SwitchOffChannelsFromSerial(IEnumerable<SessionChannelInfo> channels)
        {
            foreach (var channel in channels)
            {
                this.ChannelsOverSerialManager?.SwitchOffChannel(channel);
            }
        }

        /// <summary>Asks the unit again which channels it sends, after the plug-ins' needs changed.</summary>
        public void OnRefreshOnlineChannels(object parameter)
        {
            this.ChannelsOverSerialManager?.RefreshAvailableChannels();
            this.ChannelsOverSerialManager?.RefreshChannelLoggings();
        }

        /// <summary>Starts or stops the raw communications log: true when it just started; else the file written, if any.</summary>
        public bool SwitchLogging(out string loggedFile)
        {
            loggedFile = null;
            if (this.IsLoggingRawComms)
            {
                loggedFile = this.rawCommsLogFile;
                this.StopRawCommsLogAndSave();
                return false;
            }

            if (!this.comPort.IsOpen)
            {
                return false;
            }

            this.StartRawCommsLog(Path.Combine(Path.GetTempPath(), "VBTS_RawComms_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bin"));
            return true;
        }

        /// <summary>Writes every byte received from the unit to the file until the log is stopped.</summary>
        public void StartRawCommsLog(string fileName)
        {
            lock (this.rawLogLock)
            {
                this.rawCommsLog?.Dispose();
                this.rawCommsLogFile = fileName;
                this.rawCommsLog = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
        }

        public void StopRawCommsLogAndSave()
        {
            lock (this.rawLogLock)
            {
                this.rawCommsLog?.Flush();
                this.rawCommsLog?.Dispose();
                this.rawCommsLog = null;
            }
        }

        /// <summary>The CAN signals the connection in CAN mode expects to see.</summary>
        public void SetExpectedCANSignalsForOnlineConnection(List<CanFullSignal> canSignals)
        {
            this.expectedCanSignals = canSignals;
        }

        /// <summary>The CAN identifiers seen since the CAN connection was made.</summary>
        public HashSet<string> GetUniqueCANIds()
        {
            lock (this.uniqueCanIds)
            {
                return new HashSet<string>(this.uniqueCanIds);
            }
        }

        private void ComPortDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Once the unit's sessions are made the bytes are the unit's stream: they are taken
            // from the port's queue, unless a request of the API waits for its reply in them.
            var sessions = this.unitSessions;
            byte[] bytes = null;
            if (sessions != null && System.Threading.Monitor.TryEnter(this.comPort.Api.SyncRoot))
            {
                try
                {
                    bytes = new byte[e.Data.Count];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = e.Data.Dequeue();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.comPort.Api.SyncRoot);
                }
            }

            lock (this.rawLogLock)
            {
                if (this.rawCommsLog != null)
                {
                    byte[] logged = bytes ?? e.Data.ToArray();
                    this.rawCommsLog.Write(logged, 0, logged.Length);
                }
            }

            if (sessions != null && bytes != null)
            {
                sessions.Add(bytes);
            }
        }

        public void Dispose()
        {
            this.CloseActivePort();
            this.comPort.DataReceived -= this.ComPortDataReceived;
        }
    }
}
