/*
 * Forwards incoming serial data out through a local COM port while a replay or recording is
 * running. Messenger events drive the flow: ReplayStarted and RecordStarted open the port,
 * ReplayStopped and RecordStopped close it, and each SerialDataReceived is written to the port
 * asynchronously. The port name and baud rate come from the settings view model, and any change to
 * those settings reopens or closes the port. Opening and closing run on pool threads and share the
 * portRequest counter and portLock, so a burst of requests settles on the last one. The status
 * view model is told when the port opens or closes and each time data is sent.
 */
namespace Melmevo.LabSat.Plugins.SerialProxy
{
    using System;

    using System.ComponentModel.Composition;
    using System.IO.Ports;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using Caliburn.Micro;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.LabSat.Plugins.Messages;
    using Melmevo.LabSat.Plugins.SerialProxy.ViewModels;
    using Melmevo.Libraries.Nmea;
    using LogManager = NLog.LogManager;
    using Logger = NLog.Logger;

    [Export(typeof(IPlugin))]
    public class SerialProxyPlugin : AbstractPlugin, IHandle<SerialDataReceived>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IMessenger messenger;
        /// <summary>
        /// Serial port to output data on.
        /// </summary>
        private SerialPort serialPort;
        private SerialProxyPluginViewModel viewModel;
        private readonly object portLock = new object();
        /// <summary>
        /// Sequence number of the latest open or close request; only the work item holding the
        /// current value acts.
        /// </summary>
        private int portRequest;

        [ImportingConstructor]
        public SerialProxyPlugin(IMessenger messenger, SerialProxyPluginSettingsViewModel settings, SerialProxyPluginViewModel replay)
        {
            this.Name = "Serial Proxy";

            //// Settings
            this.HasSettings = true;
            this.Settings = settings;
            // Any settings change, such as a new port name or baud rate, re-runs the enabled
            // check, so the port is reopened with the new values or closed.
            settings.PropertyChanged += (sender, args) =>
            {
                this.InitialiseComPort();
            };
            
            //// Replay
            this.viewModel = replay;
            replay.Plugin = this;
            this.SupportsReplay = true;
            this.Replay = replay;

            //// No recording
            this.SupportsRecord = false;

            this.messenger = messenger;
            // The start messages open the port and the stop messages close it, so the port is open
            // only while a replay or recording runs.
            this.messenger.Register<SerialDataReceived>(this, this.Handle);
            this.messenger.Register<ReplayStarted>(this, this.Handle);
            this.messenger.Register<ReplayStopped>(this, this.Handle);
            this.messenger.Register<RecordStarted>(this, this.Handle);
            this.messenger.Register<RecordStopped>(this, this.Handle);

            // The flag defaults to True, so a fresh settings store triggers Upgrade once to bring
            // over user settings from the previous install. The flag is then cleared and saved so
            // later starts skip this.
            if (Properties.Settings.Default.SoftwareUpgraded)
            {
                // Upgrade the settings
                Properties.Settings.Default.Upgrade();
                // Save the upgrade done settings
                Properties.Settings.Default.SoftwareUpgraded = false;
                Properties.Settings.Default.Save();
            }
        }

        protected IMessenger Messenger
        {
            get { return this.messenger; }
        }

        protected SerialPort SerialPort
        {
            get { return serialPort; }
        }

        public virtual void Handle(SerialDataReceived message)
        {
            // Reads the field once so the null check and the write use the same object, even if a
            // pool thread closes the port and clears the field in between.
            SerialPort port = this.serialPort;
            if (port != null && port.IsOpen)
            {
                // Encoding.Default converts the text with the system's default code page.
                byte[] buffer = Encoding.Default.GetBytes(message.Data);
                try
                {
                    port.BaseStream.BeginWrite(buffer, 0, buffer.Length, new AsyncCallback(this.Callback), null);
                }
                catch (Exception ex)
                {
                    Logger.DebugException("Writing to COM port for serial proxy", ex);
                    return;
                }

                // Reached only when BeginWrite did not throw, so the activity light shows only for
                // writes that were started.
                this.viewModel.DataSent();
            }
        }

        public virtual void Handle(Melmevo.Libraries.Nmea.SerialDataReceivedEventArgs args)
        {
            if (this.serialPort != null && this.serialPort.IsOpen)
            {
                byte[] buffer = Encoding.Default.GetBytes(args.Data);
                this.serialPort.BaseStream.BeginWrite(buffer, 0, buffer.Length, null, null);

                this.viewModel.DataSent();
            }
        }

        public virtual void Handle(ReplayStarted message)
        {
            this.OpenComPort();
        }

        public virtual void Handle(ReplayStopped message)
        {
            this.CloseComPort();
        }

        public virtual void Handle(RecordStarted message)
        {
            this.OpenComPort();
        }

        public virtual void Handle(RecordStopped message)
        {
            this.CloseComPort();
        }

        protected virtual void CloseComPort()
        {
            // The close runs on a pool thread so the message handler returns at once; only the
            // most recently queued request is carried out.
            int request = Interlocked.Increment(ref this.portRequest);
            // Example: an open (counter 1) and then a close (counter 2) are queued quickly. When
            // the open item runs, the counter is 2, so it skips and only the close acts.
            ThreadPool.QueueUserWorkItem(state => { lock (this.portLock) { if (request == Thread.VolatileRead(ref this.portRequest)) this.DoCloseComPort(); } });
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void DoCloseComPort()
        {
            try
            {
                // Clearing the field after Close means the next open builds a new SerialPort from
                // the current settings.
                if (this.serialPort != null && this.serialPort.IsOpen)
                {
                    this.viewModel.IsOpen = false;
                    this.serialPort.Close();
                    this.serialPort = null;
                }
            }
            catch (Exception ex)
            {
                Logger.DebugException("Closing COM port for serial proxy", ex);
            }
        }

        protected virtual void InitialiseComPort()
        {
            if (this.Enabled)
            {
                this.OpenComPort();
            }
            else
            {
                this.CloseComPort();
            }
        }

        protected virtual void OpenComPort()
        {
            if (!this.Enabled)
            {
                return;
            }
            
            int request = Interlocked.Increment(ref this.portRequest);
            ThreadPool.QueueUserWorkItem(state => { lock (this.portLock) { if (request == Thread.VolatileRead(ref this.portRequest)) this.DoOpenComPort(); } });
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void DoOpenComPort()
        {
            try
            {
                bool updated = false;
                if (this.serialPort == null)
                {
                    this.serialPort = new SerialPort();
                }

                // If Settings is not this view model type, nothing is opened and IsOpen stays
                // unchanged.
                var settings = this.Settings as SerialProxyPluginSettingsViewModel;
                if (settings != null)
                {
                    // Check to see if we've changed the comm port or baud rate - if so we'll need to re-open the port
                    if (this.serialPort.PortName != settings.PortName)
                    {
                        if (this.serialPort.IsOpen)
                        {
                            this.serialPort.Close();
                        }

                        this.serialPort.PortName = settings.PortName;
                        updated = true;
                    }

                    // A baud rate of 0 means none is set, so the port keeps its current rate.
                    if (this.serialPort.BaudRate != settings.IntBaudRate && settings.IntBaudRate > 0)
                    {
                        if (this.serialPort.IsOpen)
                        {
                            this.serialPort.Close();
                        }

                        this.serialPort.BaudRate = settings.IntBaudRate;
                        updated = true;
                    }

                    // Force re-open of comm port if there was an update
                    if (updated && this.serialPort.IsOpen)
                    {
                        this.serialPort.Close();
                    }

                    // If the port was already open with unchanged settings, Open throws, and the
                    // catch only logs it.
                    this.serialPort.Open();
                    this.viewModel.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Logger.DebugException("Opening COM port for serial proxy", ex);
            }
        }

        private void Callback(IAsyncResult ar)
        {
            try
            {
                // Completes the write started in Handle and logs any I/O failure as a warning.
                this.serialPort.BaseStream.EndWrite(ar);
            }
            catch (Exception exception)
            {
                Logger.Warn(exception);
            }
        }
    }
}
