namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The internal RAM of a unit that logs to it (VBOX II): <see cref="VBoxSubCommand.ResetInternalRAMPointer"/>
    /// sets its write pointer back to the start, which empties it; the unit answers with an ACK.
    /// </summary>
    public partial class ComPort
    {
        /// <summary>Empties the unit's internal RAM; false when the unit did not acknowledge it.</summary>
        public bool ClearRam() =>
            StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.ResetInternalRAMPointer), 5000);
    }
}
