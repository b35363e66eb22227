namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The 5-100 Hz speed sensor's requests: the differential modes its engine offers, its highest
    /// update rates, and its GPS engine passed through for reprogramming (its lap timing gate is
    /// <see cref="SetGatePosition"/>). The sub-command numbers are not in the tree (chosen;
    /// README): they follow the set-up protocol's and the display's (0x35-0x43).
    /// </summary>
    public partial class ComPort
    {
        public const byte DgpsModesCommand = 0x45;
        public const byte MaximumUpdateRatesCommand = 0x46;
        public const byte GpsReprogrammingCommand = 0x47;

        /// <summary>The differential modes the unit offers, one bit each; 0 when it did not answer.</summary>
        public byte RequestDgpsModes()
        {
            FirstByte(VBoxQuery(DgpsModesCommand), out byte modes);
            return modes;
        }

        /// <summary>
        /// The unit's highest update rates in Hz: [main rate, NMEA rate]; both 0 when it did not answer.
        /// </summary>
        public bool RequestMaximumUpdateRates(out int mainLogRate, out int nmeaLogRate)
        {
            byte[] reply = VBoxQuery(MaximumUpdateRatesCommand);
            bool answered = reply != null && reply.Length >= 2;
            mainLogRate = answered ? reply[0] : 0;
            nmeaLogRate = answered ? reply[1] : 0;
            return answered;
        }

        /// <summary>
        /// Puts the unit's GPS engine through to the port so that its firmware can be written by the
        /// engine maker's tool; false when the unit did not acknowledge it.
        /// </summary>
        public bool UpdateGPSFirmware_StandardProtocol() =>
            StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)GpsReprogrammingCommand), 3000);
    }
}
