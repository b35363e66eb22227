namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The unit's external supply voltage, asked with the VBOX sub-command
    /// <see cref="VBoxSubCommand.ReportExternalBattery"/>.
    /// </summary>
    public partial class ComPort
    {
        /// <summary>
        /// The external supply's voltage as text (the reply is the voltage in millivolts, high
        /// byte first, as the internal battery's); empty when the unit did not answer.
        /// </summary>
        public string GetExternalVoltage()
        {
            byte[] reply = VBoxQuery((byte)VBoxSubCommand.ReportExternalBattery);
            return reply == null || reply.Length < 2 ? string.Empty : ((reply[0] << 8 | reply[1]) / 1000.0).ToString("0.00 V", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
