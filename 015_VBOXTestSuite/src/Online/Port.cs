/*
 * Wraps either a serial port found on the machine or a remote server entry shown in the port list,
 * and records whether it is active and how long ago it was created. Setting Active raises a change
 * notification only when the value actually changes.
 */
using System;
using Melmevo.Comms.Serial;
using Melmevo.Utilities;

namespace VBOXTestSuite.Online
{
    public class Port : BasePropertyChanged
    {
        private readonly AvailablePort port;

        private bool active;
        private readonly bool remotePort;

        public Port(AvailablePort port)
        {
            this.port = port;
            PortCreationUtcDateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Used for the remote entry, where the wrapped port stays null, so the members below
        /// either test remotePort first or use null-conditional access.
        /// </summary>
        public Port(bool remotePort)
        {
            this.remotePort = remotePort;
            PortCreationUtcDateTime = DateTime.UtcNow;
        }

        private DateTime PortCreationUtcDateTime { get; }

        /// <summary>
        /// Measured from construction in UTC, so changes to local time do not affect it.
        /// </summary>
        public double SecondsSinceCreation => (DateTime.UtcNow - PortCreationUtcDateTime).TotalSeconds;

        public bool RemotePort => remotePort;

        public bool Active
        {
            get => active;
            set
            {
                if (active != value)
                {
                    active = value;
                    OnPropertyChanged("Active");
                }
            }
        }

        public string PortName => remotePort ? Properties.Resources.RemoteServer : port.NameAndDescription;
        public bool IsUSB => port?.IsUsb ?? false;
        public string PortNumber => port?.Name;
        public bool IsAvailable => remotePort || port.IsAvailable;
        public bool IsBusy => !remotePort && port.IsBusy;
    }
}
