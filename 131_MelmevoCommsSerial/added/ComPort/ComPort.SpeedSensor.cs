using System.Collections.Generic;
using Melmevo.DataSource;
using Resources = Melmevo.Comms.Serial.Properties.Resources;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The port members the VB3i speed sensor module (105) calls: the unit's revision lines for its
    /// information list, and the lap timing gate taken from the unit's current position.
    /// </summary>
    public partial class ComPort
    {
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
