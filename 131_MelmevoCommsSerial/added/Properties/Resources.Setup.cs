namespace Melmevo.Comms.Serial.Properties
{
    public partial class Resources
    {
        /// <summary>The start of the unit's information line that gives its hardware version ("Hardware : 1.1f").</summary>
        public static string HardwareCode => ResourceManager.GetString("HardwareCode", resourceCulture);

        /// <summary>The start of the unit's information line that gives its programmable logic (Xilinx) code.</summary>
        public static string XilinxCode => ResourceManager.GetString("XilinxCode", resourceCulture);
    }
}
