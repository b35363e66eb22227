namespace Melmevo.Comms.Serial.Properties
{
    public partial class Resources
    {
        /// <summary>The start of the unit's information line that gives its firmware revision.</summary>
        public static string FirmwareCode => ResourceManager.GetString("FirmwareCode", resourceCulture);

        /// <summary>The start of the unit's information line that gives its GPS engine's firmware.</summary>
        public static string GpsCode => ResourceManager.GetString("GpsCode", resourceCulture);

        /// <summary>The start of the information line of the front panel's version (the VB3i speed sensor, 105).</summary>
        public static string FrontPanelVersion => ResourceManager.GetString("FrontPanelVersion", resourceCulture);

        /// <summary>The start of the information line of the front panel's application.</summary>
        public static string FrontApplication => ResourceManager.GetString("FrontApplication", resourceCulture);

        /// <summary>The front panel application that tells an Ethernet board.</summary>
        public static string MainApplication => ResourceManager.GetString("MainApplication", resourceCulture);

        /// <summary>The start of the information line that says who last updated the unit.</summary>
        public static string LastUpdatedBy => ResourceManager.GetString("LastUpdatedBy", resourceCulture);
    }
}
