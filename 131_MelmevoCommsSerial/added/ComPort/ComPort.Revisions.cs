namespace Melmevo.Comms.Serial.ComPort
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The unit's external supply voltage and the revisions of its parts, asked with the VBOX
    /// sub-commands <see cref="VBoxSubCommand.ReportExternalBattery"/> and
    /// <see cref="VBoxSubCommand.ReportRevisions"/>.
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

        /// <summary>
        /// The revision texts the unit reports, one per part, each ended by a zero byte in the
        /// reply (chosen; README); empty when the unit did not answer.
        /// </summary>
        public List<string> GetRevisions(short unitType)
        {
            byte[] reply = VBoxQuery((byte)VBoxSubCommand.ReportRevisions);
            return reply == null
                ? new List<string>()
                : new string(reply.Select(b => (char)b).ToArray()).Split('\0').Where(s => s.Length > 0).ToList();
        }
    }
}
