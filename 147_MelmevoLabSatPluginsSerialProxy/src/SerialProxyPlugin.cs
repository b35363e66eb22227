/*
 * Forwards text arriving on the messenger to a local serial port, with the port open only while a
 * replay or recording runs. Settings edits and replay and record messages request an open or a
 * close. Each request is queued on the thread pool, and the shared counter portRequest lets only
 * the newest queued request act, under portLock. The open and close work updates the view model's
 * IsOpen, and each started write calls DataSent to drive its activity indicator.
 */
using System;
using System.ComponentModel.Composition;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Melmevo.LabSat.Plugins.Messages;
using Melmevo.LabSat.Plugins.SerialProxy.ViewModels;
using Melmevo.Libraries.Nmea;

namespace Melmevo.LabSat.Plugins.SerialProxy
{
    [Export(typeof(IPlugin))]
    public partial class SerialProxyPlugin : AbstractPlugin, Caliburn.Micro.IHandle<SerialDataReceived>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IMessenger messenger;
        private SerialPort serialPort;
        private SerialProxyPluginViewModel viewModel;
        /// <summary>
        /// Serialises the queued open and close work items so two of them never touch serialPort at
        /// the same time.
        /// </summary>
        private readonly object portLock = new object();
        /// <summary>
        /// Bumped by every open or close request. A queued item acts only if the counter still
        /// holds its own number: an open gets 5 and a close then gets 6, so the open item sees 6
        /// and does nothing.
        /// </summary>
        private int portRequest;

        [ImportingConstructor]
        public SerialProxyPlugin(IMessenger messenger, SerialProxyPluginSettingsViewModel settings, SerialProxyPluginViewModel replay)
        {
            Name = "Serial Proxy";
            HasSettings = true;
            Settings = settings;
            // Any settings property change, such as a new port name or baud rate, reruns
            // InitialiseComPort so the edit reaches the port at once.
            settings.PropertyChanged += (sender, args) => InitialiseComPort();

            viewModel = replay;
            replay.Plugin = this;
            SupportsReplay = true;
            Replay = replay;
            SupportsRecord = false;

            // store a reference to the connection passed into the constructor
            this.messenger = messenger;
            // Each method group picks the Handle overload that matches the message type.
            this.messenger.Register<SerialDataReceived>(this, Handle);
            this.messenger.Register<ReplayStarted>(this, Handle);
            this.messenger.Register<ReplayStopped>(this, Handle);
            this.messenger.Register<RecordStarted>(this, Handle);
            this.messenger.Register<RecordStopped>(this, Handle);

            // Check for new version, if so upgrade our settings file
            if (Properties.Settings.Default.SoftwareUpgraded == true)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.SoftwareUpgraded = false;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets the messenger.
        /// </summary>
        protected IMessenger Messenger
        {
            get
            {
                return this.messenger;
            }
        }

        /// <summary>
        /// Gets the serial port.
        /// </summary>
        protected SerialPort SerialPort
        {
            get
            {
                return this.serialPort;
            }
        }

        /// <summary>
        /// Handles a <see cref="SerialDataReceived"/> sent with the messenger.
        /// </summary>
        /// <param name="message"><see cref="SerialDataReceived"/> instance.</param>
        public virtual void Handle(SerialDataReceived message)
        {
            // Works on a local copy so a close that nulls the field between the check and the
            // write cannot change which port is used.
            SerialPort port = this.serialPort;
            if (port != null && port.IsOpen)
            {
                // Text is turned into bytes with the system's default encoding before it goes to
                // the port.
                Byte[] data = Encoding.Default.GetBytes(message.Data);
                try
                {
                    // The write is asynchronous and Callback finishes it. If starting it throws,
                    // for example because the port closed meanwhile, the error is logged and the
                    // activity indicator is left alone.
                    port.BaseStream.BeginWrite(data, 0, data.Length, this.Callback, null);
                }
                catch (Exception e)
                {
                    Logger.DebugException("Writing to COM port for serial proxy", e);
                    return;
                }

                viewModel.DataSent();
            }
        }

        /// <summary>
        /// Handles a <see cref="Melmevo.Libraries.Nmea.SerialDataReceivedEventArgs"/> sent with the messenger.
        /// </summary>
        /// <param name="args">The <see cref="Melmevo.Libraries.Nmea.SerialDataReceivedEventArgs"/> instance.</param>
        public virtual void Handle(Melmevo.Libraries.Nmea.SerialDataReceivedEventArgs args)
        {
            if (this.serialPort != null && this.serialPort.IsOpen)
            {
                Byte[] data = Encoding.Default.GetBytes(args.Data);
                // Starts the write without a completion callback, unlike the other overload.
                serialPort.BaseStream.BeginWrite(data, 0, data.Length, null, null);

                viewModel.DataSent();
            }
        }

        public virtual void Handle(ReplayStarted message)
        {
            OpenComPort();
        }

        public virtual void Handle(ReplayStopped message)
        {
            CloseComPort();
        }

        public virtual void Handle(RecordStarted message)
        {
            OpenComPort();
        }

        public virtual void Handle(RecordStopped message)
        {
            CloseComPort();
        }

        /// <summary>
        /// Shuts down the COM port.
        /// </summary>
        protected virtual void CloseComPort()
        {
            // Open and close run on the thread pool so SerialPort calls do not block the caller;
            // only the most recently queued request is carried out.
            int request = Interlocked.Increment(ref this.portRequest);
            // The work item runs only if no newer open or close was requested after this one.
            ThreadPool.QueueUserWorkItem(state => { lock (this.portLock) { if (request == Thread.VolatileRead(ref this.portRequest)) this.DoCloseComPort(); } });
        }

        /// <summary>
        /// Shuts down the COM port.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void DoCloseComPort()
        {
            try
            {
                if (this.serialPort != null && this.serialPort.IsOpen)
                {
                    // IsOpen is cleared first so the gauge shows closed. Nulling the field makes
                    // the next open build a fresh SerialPort.
                    viewModel.IsOpen = false;
                    this.serialPort.Close();
                    this.serialPort = null;
                }
            }
            catch (Exception e)
            {
                Logger.DebugException("Closing COM port for serial proxy", e);
            }
        }

        /// <summary>
        /// Called on every settings change; the Enabled flag chooses between opening and closing.
        /// </summary>
        protected virtual void InitialiseComPort()
        {
            if (this.Enabled)
            {
                OpenComPort();
            }
            else
            {
                CloseComPort();
            }
        }

        /// <summary>
        /// Starts up the COM port.
        /// </summary>
        protected virtual void OpenComPort()
        {
            // A disabled plugin never opens the port, though closes still go through.
            if (!Enabled)
            {
                return;
            }

            int request = Interlocked.Increment(ref this.portRequest);
            ThreadPool.QueueUserWorkItem(state => { lock (this.portLock) { if (request == Thread.VolatileRead(ref this.portRequest)) this.DoOpenComPort(); } });
        }

        /// <summary>
        /// Starts up the COM port.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void DoOpenComPort()
        {
            try
            {
                bool needsRestart = false;

                // An existing port object is reused, so with unchanged settings it is only
                // reopened.
                if (this.serialPort == null)
                {
                    this.serialPort = new SerialPort();
                }

                var settingsViewModel = this.Settings as SerialProxyPluginSettingsViewModel;
                // With no port name chosen, the method returns without opening anything.
                if (settingsViewModel == null || (settingsViewModel != null && String.IsNullOrEmpty(settingsViewModel.PortName)))
                {
                    return;
                }

                // SerialPort refuses a new PortName while open, so the port is closed before the
                // name changes.
                if (!String.Equals(this.serialPort.PortName, settingsViewModel.PortName))
                {
                    if (this.serialPort.IsOpen)
                    {
                        this.serialPort.Close();
                    }
                    this.serialPort.PortName = settingsViewModel.PortName;
                    needsRestart = true;
                }
                // A baud rate of 0 means no rate is stored, and then the current rate is kept.
                if (this.serialPort.BaudRate != settingsViewModel.IntBaudRate && settingsViewModel.IntBaudRate > 0)
                {
                    if (this.serialPort.IsOpen)
                    {
                        this.serialPort.Close();
                    }
                    this.serialPort.BaudRate = settingsViewModel.IntBaudRate;
                    needsRestart = true;
                }
                if (needsRestart && this.serialPort.IsOpen)
                {
                    this.serialPort.Close();
                }

                // If the port is already open with unchanged settings, Open throws; the catch logs
                // it and IsOpen stays as it was.
                this.serialPort.Open();
                viewModel.IsOpen = true;
            }
            catch (Exception e)
            {
                Logger.DebugException("Opening COM port for serial proxy", e);
            }
        }

        /// <summary>
        /// Finishes a write started in Handle(SerialDataReceived); any error is logged as a warning
        /// rather than passed on.
        /// </summary>
        private void Callback(IAsyncResult ar)
        {
            try
            {
                this.serialPort.BaseStream.EndWrite(ar);
            }
            catch (Exception e)
            {
                Logger.Warn(e);
            }
        }
    }
}
