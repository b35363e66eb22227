/*
 * Holds the serial proxy's user-chosen COM port and baud rate, stored in the application's user
 * settings. It offers the choice lists for the UI. It raises property changes that the plugin uses
 * to reopen the port. Settings are saved to disk when the UI leaves Configure mode.
 */
namespace Melmevo.LabSat.Plugins.SerialProxy.ViewModels
{
    using System.ComponentModel.Composition;
    using System.IO.Ports;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.LabSat.Plugins.Messages;
    using Melmevo.LabSat.Plugins.SerialProxy.Properties;

    [Export]
    public class SerialProxyPluginSettingsViewModel : AbstractSubscriberPluginViewModel
    {
        protected UiMode lastMode;

        public virtual string[] AvailableBaudRates
        {
            get
            {
                // Rates are display strings with thousands separators; IntBaudRate strips the
                // commas before parsing.
                return new[] { "57,600", "115,200" };
            }
        }

        public virtual string[] AvailableSerialPorts
        {
            get
            {
                // Read anew on every access, so the list shows the ports present at that moment.
                return SerialPort.GetPortNames();
            }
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
                this.NotifyOfPropertyChange(() => this.BaudRate);
            }
        }

        /// <summary>
        /// Example: "115,200" becomes "115200" and parses to 115200. An empty or null setting gives
        /// 0, which the plugin treats as no baud rate chosen.
        /// </summary>
        public virtual int IntBaudRate
        {
            get
            {
                if (!string.IsNullOrEmpty(this.BaudRate))
                {
                    string baudRate = this.BaudRate.Replace(",", string.Empty);
                    return int.Parse(baudRate);
                }

                return 0;
            }
        }

        public virtual string PortName
        {
            get
            {
                // The setting key is spelled PortlName in the settings class; this property maps
                // to it.
                return Settings.Default.PortlName;
            }
            set
            {
                Settings.Default.PortlName = value;
                this.NotifyOfPropertyChange(() => this.PortName);
            }
        }

        protected virtual void Handle(ModeChanged message)
        {
            // Save the settings on changing mode from configure
            if (this.lastMode == UiMode.Configure && message.Mode != UiMode.Configure)
            {
                Settings.Default.Save();
            }

            this.lastMode = message.Mode;
        }

        protected override void Register(IMessenger messenger)
        {
            messenger.Register<ModeChanged>(this, this.Handle);
        }
    }
}
