/*
 * Describes the unit's 0x2000-byte settings memory as marshalable structs so a raw byte image can
 * become typed fields. Model takes that image in its constructor and keeps the result in eeprom.
 * Nested structs give the layout of sub-records such as the CAN bus, wheel-speed units and virtual
 * gates, and Addresses records byte offsets of selected fields for reading or writing parts of the
 * image. LapTimingSettings downloads single VirtualGateDefinition records at the StartGate and
 * EndGate offsets of this layout.
 */
using Melmevo.Core;
using Melmevo.Setup.Eeprom;
using Melmevo.Utilities.Win;
using System;
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    internal class Model
    {
        /// <summary>
        /// Values follow declaration order from Off = 0, so Subject is 1, Target1 2 and Target2 3,
        /// the codes listed against EepromDefinition.AdasMode; Error is -1.
        /// </summary>
        public enum ADASmode_t
        {
            Off = 0,
            Subject,
            Target1,
            Target2,
            Error = -1
        }

        /// <summary>
        /// Each constant is the byte offset of a field in EepromDefinition under Pack = 1: the
        /// header is 1 + 25 + 20 + 20 + 2 = 68 bytes, and 15 DANT floats bring CANBus to 68 + 60 =
        /// 128 = 0x0080.
        /// </summary>
        internal struct Addresses
        {
            internal const int CanBus = 0x0080;
            /// <summary>
            /// GPS_ElevationMask comes after the 20-byte CanBus_t and three floats: 128 + 20 + 12 =
            /// 160 = 0x00A0.
            /// </summary>
            internal const int ElevationMask = 0x00A0;
            /// <summary>
            /// After six GPS floats, nine offset floats and eleven imu floats, CAN_Id1_40 starts at
            /// 252 = 0x00FC.
            /// </summary>
            internal const int CanTxIdentifiers1To40 = 0x00FC;
            internal const int CanTxIdentifiers41To49 = 0x04A0;
            internal const int Ethernet = 0x04F0;
            /// <summary>
            /// Ethernet plus 8 bytes, the position of Ethernet_t.SlaveMode after its two UInt32
            /// fields.
            /// </summary>
            internal const int EthernetMode = 0x04F8;
            /// <summary>
            /// Ethernet at 0x04F0 plus 12 bytes plus the 6892-byte Spare2 gives 8168 = 0x1FE8,
            /// which holds only if Ethernet_t marshals as 12 bytes.
            /// </summary>
            internal const int Constellation = 0x1FE8;
        }

        /// <summary>
        /// Single constellations are separate bits, so combinations OR together: GpsGalileoGlonass
        /// is 1 | 8 | 2 = 11 and GpsGalileoBeidou is 1 | 8 | 4 = 13.
        /// </summary>
        [Flags]
        public enum ConstellationTypes
        {
            Gps = 0x00000001,
            Glonass = 0x00000002,
            Beidou = 0x00000004,
            Galileo = 0x00000008,
            GpsGalileoGlonass = Gps | Galileo | Glonass,
            GpsGalileoBeidou = Gps | Galileo | Beidou
        }

        /// <summary>
        /// Pack = 1 removes padding so each field sits at the offset the unit uses, and Size =
        /// 0x2000 fixes the image at 8192 bytes; the field sizes add up so that Checksum ends
        /// exactly at 8192.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 0x2000)]
        internal struct EepromDefinition
        {
            internal byte LocationZero;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal byte[] Spare;

            internal float DANT_enabled;
            internal float DANT_separation;
            internal float DANT_orientation;
            internal float DANT_alignment;
            internal float DANT_level;
            internal float DANT_COG_Slip_Lat;	// Antenna lateral offset compensation for vehicle slip angle
            internal float DANT_COG_Slip_Lng;	// Antenna lateral offset compensation for vehicle slip angle
            internal float DANT_FL_Slip_Lat;
            internal float DANT_FL_Slip_Lng;
            internal float DANT_FR_Slip_Lat;
            internal float DANT_FR_Slip_Lng;
            internal float DANT_RL_Slip_Lat;
            internal float DANT_RL_Slip_Lng;
            internal float DANT_RR_Slip_Lat;
            internal float DANT_RR_Slip_Lng;

            internal CanBus_t CANBus;

            internal float GPS_DGPSmode;
            internal float GPS_DGPSrate;
            internal float GPS_DynamicMode;
            internal float GPS_ElevationMask;
            internal float GPS_MinimumSpeed;
            internal float IMUIntegration;

            internal float imu2gpsxoffset;          // IMU to antenna offsets
            internal float imu2gpsyoffset;
            internal float imu2gpszoffset;

            internal float imu2selpntxoffset;       // IMU to sel-pnt offsets
            internal float imu2selpntyoffset;
            internal float imu2selpntzoffset;

            internal float Ant2WSSxoffset;          // antenna to wheelspeed centre offsets
            internal float Ant2WSSyoffset;
            internal float Ant2WSSzoffset;

            internal float imu_location;
            internal float imu_roofmount;
            internal float imu_rolloffset;
            internal float imu_pitchoffset;
            internal float imu_yawoffset;
            internal float imu_gyrorolloffset;
            internal float imu_gyropitchoffset;
            internal float imu_gyroyawoffset;
            internal float imu_Orientation1;
            internal float imu_Orientation2;
            internal float imu_wheelspeeds;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            internal UInt32[] CAN_Id1_40;

            internal UInt32 BrakeTriggerBlocktime;	// Blocktime from VBOX startup before allowing a brake test to commence

            internal float serialoutputmode;		// bit mask for CAN code
            
            internal int dtls;
            internal int autodtls;
            internal int receiveddtls;
            
            internal float digitalIOinputmode;
            internal float digitalIOoutputmode;
            internal float digitalIOoutputppm;

            internal float gateWidth;
 
            /// <summary>
            /// StartGate begins right after gateWidth at offset 448 and EndGate at 496, the
            /// addresses LapTimingSettings downloads from.
            /// </summary>
            internal VirtualGateDefinition StartGate;
            internal VirtualGateDefinition EndGate;

            /// <summary>
            /// Eight 48-byte split gates follow EndGate, from offset 544 to 928; their count
            /// becomes MaximumSplitCount when this array is passed to LapTimingSettings.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal VirtualGateDefinition[] SplitGate;

            internal float laptimingCANpulsewidth;
            internal float laptimingpulsewidth;
            internal int laptimingpulsepolarity;
            internal float laptimingretriggertime;
            internal float laptimingsplittosplit;

            internal float braketestspeedstart;
            internal float braketestspeedend;

            internal float braketestcorrecteddistauto;
            internal float braketestcorrecteddiststartspeed;

            internal int AdasMode;						//	0 = Off
                                                        //	1 = Subject
                                                        //	2 = Single Target
                                                        //	3 = Multi Target
            internal float ADASMultiTarget_Unused;
            internal float ADASSmoothSpeedThreshold;
            internal float ADASSmoothDistance;

            internal float lngrangeoffsettarget1;	// Single Target Rear Position.   Distance from target's virtual GPS ref point to machine virtual GPS ref point
            internal float latrangeoffsettarget1;
            internal float lngrangeoffsetsubject;	// Single Target Front position.  Distance from subject's virtual front GPS ref point to machine virtual GPS ref point
            internal float latrangeoffsetsubject;

            internal double ADASoffsetreflanepoint1_latrad;
            internal double ADASoffsetreflanepoint1_lngrad;
            internal double ADASoffsetreflanepoint1_alt;

            internal double ADASoffsetreflanepoint2_latrad;
            internal double ADASoffsetreflanepoint2_lngrad;
            internal double ADASoffsetreflanepoint2_alt;

            internal int KF_StatusBits;

            internal int GPS_DGPSmodeRTCM_V3_NTRIP;
            internal VCIUnit_t imu_WheelSpeed1;
            internal VCIUnit_t imu_WheelSpeed2;
            
            internal int NMEAserialoutputrate;
            internal UInt32 GGA;
            internal UInt32 GLL;
            internal UInt32 GSA;
            internal UInt32 GST;
            internal UInt32 GSV;
            internal UInt32 RMC;
            internal UInt32 VTG;
            internal UInt32 ZDA;

            internal UInt32 P_ATT;
            internal UInt32 RL_1;

            internal float RobotMode;
            internal float RobotMode_TrackHeading;

            internal double RobotMode_TrackHeading_point1_latrad;
            internal double RobotMode_TrackHeading_point1_lngrad;
            internal double RobotMode_TrackHeading_point1_alt;

            internal double RobotMode_TrackHeading_point2_latrad;
            internal double RobotMode_TrackHeading_point2_lngrad;
            internal double RobotMode_TrackHeading_point2_alt;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            internal UInt32[] CAN_Id41_49;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            internal byte[] Spare1;

            // Robot Controller
            internal float RobotBlend;

            /// <summary>
            /// Ethernet_t has no StructLayout attribute, so its marshalled size here includes
            /// padding after SlaveMode.
            /// </summary>
            internal Ethernet_t Ethernet;

            // Spare
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6892)]
            internal byte[] Spare2;

            internal UInt32 Constellations;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            //Read-only
            internal byte[] Spare3;
            //Checksum required below
            internal UInt32 MainAppSpecialCode;
            internal UInt32 BootloadSpecialCode;
            internal UInt32 SerialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            //Read-only
            internal byte[] Spare4;
            /// <summary>
            /// The two-byte checksum is the last field, at offset 8190.
            /// </summary>
            internal UInt16 Checksum;
        }

        /// <summary>
        /// Two UInt32 fields and a byte; under default sequential layout the struct is padded to 12
        /// bytes, which the offsets in Addresses assume.
        /// </summary>
        internal struct Ethernet_t
        {
            internal UInt32 MelmevoUnitIp;
            internal UInt32 RobotControllerIp;
            internal byte SlaveMode;
        }
        /// <summary>
        /// 4 + 1 + 1 + 1 + 1 + 4 + 4 = 16 bytes, matching the declared Size; EepromDefinition holds
        /// two of these as imu_WheelSpeed1 and imu_WheelSpeed2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
        public struct VCIUnit_t
        {
            public UInt32 RequestID;
            public byte RequestPositionStart;
            public byte RequestLength;
            public byte RequestDirection;
            public byte DLC;
            public float Scale;
            public float Offset;
        }

        /// <summary>
        /// Six 8-byte doubles make the 48-byte Size. The first three describe one position and the
        /// Reference three a second one; LapTimingSettings converts the longitude and latitude of
        /// both into a SplitPoint and does not read either altitude.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 48)]
        public struct VirtualGateDefinition
        {
            public double LongitudeRadians;
            public double LatitudeRadians;
            public double Altitude;
            public double LongitudeRadiansReference;
            public double LatitudeRadiansReference;
            public double AltitudeReference;
        }

        /// <summary>
        /// Two UInt32 and three float fields make the 20 bytes it occupies at offset 0x0080.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 20)]
        internal struct CanBus_t
        {
            internal UInt32 BaudRate_Input;
            internal float Termination_Input;
            internal UInt32 BaudRate_Output;
            internal float Termination_Output;
            internal float Updaterate;
        }

        /// <summary>
        /// Filled once by the constructor; as a struct it is a value type, so a copy taken from
        /// this field does not write back to it.
        /// </summary>
        internal Model.EepromDefinition eeprom;

        /// <summary>
        /// data is the raw settings image; StructureFunctions.Create marshals it into an
        /// EepromDefinition using the layout above.
        /// </summary>
        internal Model(byte[] data)
        {
            eeprom = (Model.EepromDefinition)StructureFunctions.Create(data, typeof(Model.EepromDefinition));
        }

    }
}
