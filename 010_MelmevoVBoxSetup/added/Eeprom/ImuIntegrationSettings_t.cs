// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields of the 0x8001 layout's IMU settings (ImuIntegrationSettings_Layout_0x8001), in the same
// order, with the UWB-to-IMU lever arm that the conversion to the current layout writes, at
// 4256 (VBox3iv3.Addresses.Uwb2Imu); 136 bytes, 4144 to the ADAS settings at 4280.
using System.Runtime.InteropServices;
using System.Text;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImuIntegrationSettings_t
    {
        /// <summary>The layout that added the UWB-to-IMU lever arm.</summary>
        private const ushort Uwb2ImuLayout = 0x8002;

        public LeverArmOffsets_t Ant2Imu;
        public LeverArmOffsets_t Imu2Selpnt;
        public LeverArmOffsets_t Ant2Wss;
        public ByteSwapped.Single Enabled;
        public ByteSwapped.Single Location;
        public ByteSwapped.Single RoofMount;
        public ByteSwapped.Single WheelSpeeds;
        public ByteSwapped.Single UwbRoofMount;
        public ByteSwapped.Single AbdSmoothing;
        public ByteSwapped.Int32 StatusBits;
        public ByteSwapped.Single Orientation1;
        public ByteSwapped.Single Orientation2;
        private ByteSwapped.Single padding;
        public LeverArmOffsets_t Uwb2Imu;

        /// <summary>
        /// The settings as text, as the 0x8001 layout gives them, with the UWB lever arm in the
        /// layouts that have it.
        /// </summary>
        public string ToString(uint eepromLayout)
        {
            var text = new StringBuilder(Enabled == 0 ? "Not enabled" : "Enabled")
                .AppendLine().AppendLine("Roof mount " + (RoofMount == 0 ? "not enabled" : "enabled"))
                .AppendLine("Robot blend " + (AbdSmoothing == 0 ? "not enabled" : "enabled"))
                .AppendLine("ADAS mode " + ((StatusBits & 1) == 1 ? "enabled" : "not enabled"))
                .AppendLine("Static initialisation " + ((StatusBits & (1 << 2)) == (1 << 2) ? "not enabled" : "enabled"))
                .AppendLine("Humanetics IMU mode " + ((StatusBits & (1 << 1)) == (1 << 1) ? "enabled" : "not enabled"))
                .AppendLine(string.Format("IMU to antenna offset : {0}", Ant2Imu))
                .AppendLine(string.Format("IMU to reference offset : {0}", Imu2Selpnt))
                .AppendLine("WheelSpeeds " + (WheelSpeeds == 0 ? "not configued" : "configured"))
                .AppendLine(string.Format("Antenna to wheel reference point : {0}", Ant2Wss));
            if (eepromLayout >= Uwb2ImuLayout)
            {
                text.AppendLine(string.Format("UWB to IMU offset : {0}", Uwb2Imu));
            }
            return text.ToString();
        }

        public override string ToString() => ToString(VBox3iv3.CurrentEepromLayout);
    }
}
