// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the dual
// antenna configuration of the 0x8001 layout (DantConfig0x8001_t), whose last word the current
// layout uses for the alignment speed (VBox3iv3.Addresses.AlignmentSpeedMetresPerSecond, 1364);
// 64 bytes, 1304 to the CAN pass-through at 1368.
using System.Runtime.InteropServices;
using System.Text;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DantConfig_t
    {
        public ByteSwapped.Single Enabled;
        public ByteSwapped.Single Separation;
        public ByteSwapped.Single Orientation;
        public ByteSwapped.Single Alignment;
        public ByteSwapped.Single Level;
        public ByteSwapped.Single COG_Slip_Lat;
        public ByteSwapped.Single COG_Slip_Lng;
        public ByteSwapped.Single FL_Slip_Lat;
        public ByteSwapped.Single FL_Slip_Lng;
        public ByteSwapped.Single FR_Slip_Lat;
        public ByteSwapped.Single FR_Slip_Lng;
        public ByteSwapped.Single RL_Slip_Lat;
        public ByteSwapped.Single RL_Slip_Lng;
        public ByteSwapped.Single RR_Slip_Lat;
        public ByteSwapped.Single RR_Slip_Lng;
        public ByteSwapped.Single AlignmentSpeedMetresPerSecond;

        public override string ToString()
        {
            if (Enabled == 0)
            {
                return "Not enabled";
            }
            return new StringBuilder()
                .AppendLine(string.Format("Enabled, Separation = {0}, Orientation = {1}, Alignment = {2}, Level = {3}, Alignment speed = {4} m/s", (float)Separation, Orientation == 0 ? "Pitch" : "Roll", (float)Alignment, (float)Level, (float)AlignmentSpeedMetresPerSecond))
                .AppendLine("   Centre of gravity : Latitude = " + Offset(COG_Slip_Lat, "Left", "Right") + ", Longitude = " + Offset(COG_Slip_Lng, "Behind", "Ahead"))
                .AppendLine("   Front left : Latitude = " + Offset(FL_Slip_Lat, "Left", "Right") + ", Longitude = " + Offset(FL_Slip_Lng, "Behind", "Ahead"))
                .AppendLine("   Front right : Latitude = " + Offset(FR_Slip_Lat, "Left", "Right") + ", Longitude = " + Offset(FR_Slip_Lng, "Behind", "Ahead"))
                .AppendLine("   Rear left : Latitude = " + Offset(RL_Slip_Lat, "Left", "Right") + ", Longitude = " + Offset(RL_Slip_Lng, "Behind", "Ahead"))
                .Append("   Rear right : Latitude = " + Offset(RR_Slip_Lat, "Left", "Right") + ", Longitude = " + Offset(RR_Slip_Lng, "Behind", "Ahead"))
                .ToString();
        }

        private static string Offset(float offset, string negative, string positive) =>
            offset == ENUpoint_t.NotSet ? "Not set" : (offset < 0 ? negative : positive) + " " + System.Math.Abs(offset).ToString("0.00") + "m";
    }
}
