namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The VBOX Micro's distance request: <see cref="StandardProtocol.VBoxCommand"/> with
    /// <see cref="ResetTotalDistanceCommand"/> sets the unit's accumulated distance back to zero; the
    /// unit answers with an ACK.
    /// </summary>
    public partial class ComPort
    {
        /// <summary>The VBOX sub-command that resets the accumulated distance (chosen; README).</summary>
        public const byte ResetTotalDistanceCommand = 0x35;

        /// <summary>
        /// Sets the unit's accumulated distance back to zero; false when the unit did not
        /// acknowledge it.
        /// </summary>
        public bool ResetTotalDistance() =>
            StandardCommand(StandardProtocol.Request(StandardProtocol.VBoxCommand, ResetTotalDistanceCommand));
    }
}
