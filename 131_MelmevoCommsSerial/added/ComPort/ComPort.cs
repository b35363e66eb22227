namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The serial port of a VBOX unit.
    /// </summary>
    public partial class ComPort : LowLevelComPort
    {
        /// <summary>
        /// How the data of a transfer is encrypted.
        /// </summary>
        public enum EncryptionType
        {
            None,
            TDES,
        }

        /// <summary>
        /// The outcome of asking the unit to go back to its default settings.
        /// </summary>
        public enum ResetDefaultSettingsResponse
        {
            Success,
            Failed,
            Timeout,
            NotAvailable,
            NoResponse,
        }

        public ComPort() : this(string.Empty)
        {
        }

        public ComPort(string portName) : base(portName)
        {
        }

        /// <summary>
        /// The line speed; it takes effect at once on an open port, otherwise when the port opens.
        /// </summary>
        public SerialBaudRate BaudRate
        {
            get => Settings.BaudRate;
            set
            {
                Settings.BaudRate = value;
                if (IsOpen && value != SerialBaudRate.brUser)
                {
                    Settings.Port.BaudRate = (int)value;
                }
                RaisePropertyChanged(nameof(BaudRate));
            }
        }
    }
}
