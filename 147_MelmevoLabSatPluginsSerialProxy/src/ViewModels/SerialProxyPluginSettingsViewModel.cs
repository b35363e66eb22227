/*
 * Settings page for the proxy that offers baud rates and the system's serial ports and stores the
 * user's choices in application settings. Changes are written to disk when the UI leaves Idle
 * mode.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.LabSat.Plugins.Messages;
using Melmevo.LabSat.Plugins.SerialProxy.Properties;
using System.ComponentModel.Composition;
using System.IO.Ports;

namespace Melmevo.LabSat.Plugins.SerialProxy.ViewModels
{
    [Export]
    public class SerialProxyPluginSettingsViewModel : AbstractSubscriberPluginViewModel
    {
        /// <summary>
        /// Last mode seen; it starts at the enum's default value until the first ModeChanged
        /// arrives.
        /// </summary>
        protected UiMode lastMode;

        public virtual string[] AvailableBaudRates
        {
            // Shown with thousands separators; IntBaudRate strips them before parsing.
            get { return new[] { "57,600", "115,200" }; }
        }

        public virtual string[] AvailableSerialPorts
        {
            // Queried again on every read, so ports plugged in later appear.
            get { return SerialPort.GetPortNames(); }
        }

        public virtual string BaudRate
        {
            get
            {
                return Settings.Default.BaudRate;
            }
            set
            {
                Settings.Default.BaudRate = value;
                // This notification fires the plugin's PropertyChanged handler, which reopens or
                // closes the port.
                NotifyOfPropertyChange(() => BaudRate);
            }
        }

        public virtual int IntBaudRate
        {
            // "115,200" becomes "115200" and then 115200; an empty setting gives 0. A value that
            // is not a number makes int.Parse throw.
            get { return string.IsNullOrEmpty(BaudRate) ? 0 : int.Parse(BaudRate.Replace(",", string.Empty)); }
        }

        public virtual string PortName
        {
            get
            {
                return Settings.Default.PortlName;
            }
            set
            {
                Settings.Default.PortlName = value;
                NotifyOfPropertyChange(() => PortName);
            }
        }

        protected virtual void Handle(ModeChanged message)
        {
            // Saves only on leaving Idle: Idle to a non-Idle mode saves, but moving between two
            // non-Idle modes does not.
            if (lastMode == UiMode.Idle && message.Mode != UiMode.Idle)
            {
                Settings.Default.Save();
            }
            lastMode = message.Mode;
        }

        protected override void Register(IMessenger messenger)
        {
            messenger.Register<ModeChanged>(this, Handle);
        }
    }
}
