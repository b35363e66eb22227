using System.Collections.Generic;
using Melmevo.DataSource;
using Resources = Melmevo.Comms.Serial.Properties.Resources;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The speed sensors' requests: a lap timing gate set at the unit's present position (test mode),
    /// the unit's revision lines, the differential modes its engine offers, its highest update rates, and its GPS engine
    /// passed through for reprogramming. The sub-command numbers are not in the tree (chosen;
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

        /// <summary>
        /// The unit's revisions as the module's information list shows them ("label : value"): its
        /// firmware and hardware revisions and its GPS engine's firmware; a revision the unit does not
        /// answer is left out. The revision requests are the same for every unit type.
        /// </summary>
        public List<string> GetRevisions(byte unitType)
        {
            var revisions = new List<string>();
            if (GetFirmwareRevision(out byte firmware))
            {
                revisions.Add($"{Resources.FirmwareCode} : {firmware}");
            }

            if (GetHardwareRevision(out byte hardware))
            {
                revisions.Add($"{Resources.HardwareCode} : {hardware}");
            }

            string gps = GetGpsRevision();
            if (!string.IsNullOrEmpty(gps))
            {
                revisions.Add($"{Resources.GpsCode} : {gps}");
            }

            return revisions;
        }

        /// <summary>
        /// Test mode's <see cref="TestSubCommand.SetGatePosition"/>: the unit takes its current position as the
        /// gate of the type given (start, finish or a split) and stores it in its settings memory.
        /// </summary>
        public bool SetGatePosition(SplitType gate) =>
            StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)SetupProtocol.TestCommand, (byte)TestSubCommand.SetGatePosition, (byte)gate), 5000);
    }
}
