namespace Melmevo.VBox.Setup
{
    using static Melmevo.VBox.Setup.Eeprom.VBox4;
    using Melmevo.Utilities.Win;

    /// <summary>
    /// Defines the <see cref="EthernetSettings" />
    /// </summary>
    public class EthernetSettings : BasePropertyChanged
    {
        /// <summary>
        /// Defines the melmevoUnitIpAddress
        /// </summary>
        private uint melmevoUnitIpAddress;

        /// <summary>
        /// Defines the subnet
        /// </summary>
        private uint subnet;

        /// <summary>
        /// Defines the destinationIpAddress
        /// </summary>
        private uint destinationIpAddress;

        /// <summary>
        /// Defines the destinationPort
        /// </summary>
        private uint destinationPort;

        /// <summary>
        /// Defines the mode
        /// </summary>
        private EthernetMode mode;

        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetSettings"/> class.
        /// </summary>
        /// <param name="settings">The settings<see cref="EthernetSettings_t"/></param>
        public EthernetSettings(EthernetSettings_t settings)
        {
            // The casts copy the raw fields as unsigned 32-bit values; IP addresses are held as
            // packed integers and no formatting or checking is done here.
            this.melmevoUnitIpAddress = (uint)settings.MelmevoUnitIP;
            this.subnet = (uint)settings.Subnet;
            this.destinationIpAddress = (uint)settings.DestinationIP;
            this.destinationPort = (uint)settings.DestinationPort;
            this.mode = settings.Mode;
        }

        /// <summary>
        /// Gets or sets the DestinationIpAddress
        /// </summary>
        public uint DestinationIpAddress
        {
            get => this.destinationIpAddress;
            set
            {
                // Every setter raises a change only when the value actually differs, so writing
                // the same value back makes no UI update.
                if (value != this.destinationIpAddress)
                {
                    this.destinationIpAddress = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the DestinationPort
        /// </summary>
        public uint DestinationPort
        {
            get => this.destinationPort;
            set
            {
                if (value != this.destinationPort)
                {
                    this.destinationPort = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Mode
        /// </summary>
        public EthernetMode Mode
        {
            get => this.mode;
            set
            {
                if (value != this.mode)
                {
                    this.mode = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the MelmevoUnitIpAddress
        /// </summary>
        public uint MelmevoUnitIpAddress
        {
            get => this.melmevoUnitIpAddress;
            set
            {
                if (value != this.melmevoUnitIpAddress)
                {
                    this.melmevoUnitIpAddress = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Subnet
        /// </summary>
        public uint Subnet
        {
            get => this.subnet;
            set
            {
                if (value != this.subnet)
                {
                    this.subnet = value;
                    this.RaisePropertyChanged();
                }
            }
        }
    }
}
