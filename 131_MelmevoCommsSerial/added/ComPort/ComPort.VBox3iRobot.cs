namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The VBOX 3i robot module's requests: its Bluetooth module's firmware and its front panel's
    /// hardware (the sub-commands <see cref="VBoxSubCommand"/> names), and the GPS engine's message
    /// rate as text in seconds (its sub-command is not in the tree: chosen, README).
    /// </summary>
    public partial class ComPort
    {
        public const byte GpsMessageSpeedCommand = 0x48;

        public string GetBluetoothFirmware() => Text(VBoxQuery((byte)VBoxSubCommand.ReportBluetoothFirmware));

        public string GetFrontPanelHardware() => Text(VBoxQuery((byte)VBoxSubCommand.ReportFrontPanelHardware));

        /// <summary>The engine's message interval in seconds as text ("0.1"); false when the unit did not answer.</summary>
        public bool GetGpsMessageSpeed(out string speed)
        {
            byte[] reply = VBoxQuery(GpsMessageSpeedCommand);
            speed = Text(reply);
            return reply != null;
        }
    }
}
