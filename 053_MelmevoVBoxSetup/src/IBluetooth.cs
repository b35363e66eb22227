namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is the interface which allows the Bluetooth module to be checked for which Pro Series Tests the Bluetooth is licensed for.
    /// </summary>
    public interface IBluetooth
    {
        /// <summary>
        /// Gets the firmware version installed on the Bluetooth module in the RS232 slot.
        /// </summary>
        /// <returns>The currently installed firmware version.</returns>
        string GetBluetoothFirmware();
    }
}
