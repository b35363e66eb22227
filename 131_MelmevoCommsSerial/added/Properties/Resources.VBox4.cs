namespace Melmevo.Comms.Serial.Properties
{
    public partial class Resources
    {
        /// <summary>The start of the VBOX 4's information line that gives its Bluetooth module's firmware.</summary>
        public static string BluetoothFirmware => ResourceManager.GetString("BluetoothFirmware", resourceCulture);

        /// <summary>The start of the VBOX 4's information line that gives its WiFi firmware.</summary>
        public static string BluetoothWifi => ResourceManager.GetString("BluetoothWifi", resourceCulture);

        /// <summary>The start of the VBOX 4's information line that gives its main board's hardware.</summary>
        public static string VBox4MainBoardInformation => ResourceManager.GetString("VBox4MainBoardInformation", resourceCulture);

        /// <summary>The text shown while the unit reloads its EEPROM.</summary>
        public static string ReloadingEeprom => ResourceManager.GetString("ReloadingEeprom", resourceCulture);
    }
}
