/*
 * Describes an 8192-byte EEPROM image as a packed, sequential struct that can be marshalled byte
 * for byte. It also names the byte offsets of the sections that are addressed directly and lists
 * fixed regions with their lengths. Multi-byte values are stored byte-swapped relative to how they
 * are shown, so the shown readers pass each one through Maths.ByteSwap before use.
 * EepromDefinition.ToString hands a boxed copy of itself to Helper.GetObjectAsString, which walks
 * the public fields by reflection, decodes some fields by name and swaps the rest through
 * SwapByteOrder. CanBus_t, VirtualGateDefinition and Ethernet_t print through their own ToString
 * overrides, which do their own swapping.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

namespace Melmevo.VBox.Setup.Eeprom
{
    using System.Text;
    using Melmevo.Core;
    using Melmevo.DataSource;

    /// <summary>
    /// Groups the address constants, the fixed-region list, the layout structs and the text dump
    /// for this EEPROM image.
    /// </summary>
    public class VB3iS
    {
        #region Declarations

        /// <summary>
        /// Each constant equals the offset of the matching field in EepromDefinition, so changing
        /// either side means changing the other. The header bytes 1 + 25 + 20 + 20 + 2 end at 0x44,
        /// and fifteen 4-byte floats bring CanBus to 0x80. ElevationMask is the fourth GPS float,
        /// at 0x94 + 3 * 4 = 0xA0. CanTxIdentifiers1To40 follows ten IMU floats and eleven unit
        /// floats: 0xA8 + 40 + 44 = 0xFC.
        /// </summary>
        public struct Addresses
        {
            public const int CanBus = 0x00000080;
            public const int ElevationMask = 0x000000A0;
            public const int CanTxIdentifiers1To40 = 0x000000FC;
            public const int CanTxIdentifiers41To49 = 0x000004A0;
            public const int Ethernet = 0x000004F0;
            /// <summary>
            /// Points at Ethernet_t.SlaveMode, which follows the two 4-byte addresses: 0x4F0 + 8 =
            /// 0x4F8.
            /// </summary>
            public const int EthernetMode = 0x000004F8;
            /// <summary>
            /// The uint Constellations sits here, after the 9-byte Ethernet block ending at 0x4F9
            /// and 6895 spare bytes: 0x4F9 + 0x1AEF = 0x1FE8.
            /// </summary>
            public const int Constellation = 0x00001FE8;
            /// <summary>
            /// The 65 bytes from here hold the three version arrays, 25 + 20 + 20, which is the
            /// length FixedLocations gives for this address.
            /// </summary>
            internal const int EepromVersion = 0x00000001;
            internal const int MainAppSpecialCode = 0x00001FF0;
            internal const int BootloadSpecialCode = 0x00001FF4;
            internal const int SerialNumber = 0x00001FF8;
            /// <summary>
            /// Covers the last two bytes, 0x1FFE and 0x1FFF, of the 0x2000-byte image.
            /// </summary>
            internal const int Checksum = 0x00001FFE;
        }

        /// <summary>
        /// Defines the locations that do not change
        /// </summary>
        public static readonly List<FixedLocation> FixedLocations = new List<FixedLocation>
        {
           new FixedLocation(Addresses.EepromVersion,65), // Version string
           new FixedLocation(Addresses.MainAppSpecialCode,Marshal.SizeOf(typeof(uint))),   // Main Application Special Code
           new FixedLocation(Addresses.BootloadSpecialCode,Marshal.SizeOf(typeof(uint))),  // Bootload Application Special Code
           new FixedLocation(Addresses.SerialNumber,Marshal.SizeOf(typeof(uint))),      // Serial number,
           new FixedLocation(Addresses.Checksum,Marshal.SizeOf(typeof(ushort)))
        };

        /// <summary>
        /// A bit set in which the two combined members are unions of single bits. 0x0B is Gps |
        /// Glonass | Galileo (0x01 + 0x02 + 0x08), and 0x0D is Gps | Beidou | Galileo (0x01 + 0x04
        /// + 0x08).
        /// </summary>
        [Flags]
        public enum ConstellationTypes : int
        {
            /// <summary>
            /// GPS
            /// </summary>
            Gps = 0x01,
            /// <summary>
            /// Glonass
            /// </summary>
            Glonass = 0x02,

            /// <summary>
            /// Beidou
            /// </summary>
            Beidou = 0x04,

            /// <summary>
            /// Galileo
            /// </summary>
            Galileo = 0x08,

            /// <summary>
            /// GPS, Galileo & Glonass
            /// </summary>
            GpsGalileoGlonass = 0x0B,

            /// <summary>
            /// GPS, Galileo & Beidou
            /// </summary>
            GpsGalileoBeidou = 0x0D,
        }

        /// <summary>
        /// Raw values of Ethernet_t.SlaveMode; Ethernet_t.ToString shows any byte not listed here,
        /// such as 2, as Off.
        /// </summary>
        public enum EthernetSlaveMode : byte
        {
            Off = 0,
            Abd = 1,
            Melmevo = 8,
        }

        /// <summary>
        /// Size = 0x2000 with Pack = 1 makes the marshalled struct exactly the image length with no
        /// padding between fields. Each field's offset is therefore the running sum of the sizes
        /// before it. The trailing offset comments and Addresses depend on that, so inserting,
        /// removing or resizing a field shifts every later one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 0x00002000, Pack = 1)]    //8192
        public struct EepromDefinition
        {                                                           // Offset ************
            /// <summary>
            /// A single byte at offset 0 puts the version text at Addresses.EepromVersion, which is
            /// 1.
            /// </summary>
            public byte LocationZero;                                   //      0
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;                         //      0x01
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;                           //      0x1a
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;                           //      0x2E
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] Spare;                                        //      0x42

            /// <summary>
            /// These fifteen floats fill 0x44 to 0x7F, so CANBus lands at Addresses.CanBus.
            /// </summary>
            public float DANT_enabled;                      // CommsConfigData      0x0044
            public float DANT_separation;
            public float DANT_orientation;
            public float DANT_alignment;                // 0=Inline, 1=Left, 2=Right
            public float DANT_level;                    // 0=Co-Linear, any positive value is an axial offset
            public float DANT_COG_Slip_Lat;
            public float DANT_COG_Slip_Lng;
            public float DANT_FL_Slip_Lat;
            public float DANT_FL_Slip_Lng;
            public float DANT_FR_Slip_Lat;
            public float DANT_FR_Slip_Lng;
            public float DANT_RL_Slip_Lat;
            public float DANT_RL_Slip_Lng;
            public float DANT_RR_Slip_Lat;
            public float DANT_RR_Slip_Lng;

            /// <summary>
            /// The 20-byte CanBus_t occupies 0x80 to 0x93.
            /// </summary>
            public CanBus_t CANBus;                         // CANbus setting       0x0080

            public float GPS_DGPSmode;                  // GPSconfigData
            public float GPS_DGPSrate;
            public float GPS_DynamicMode;
            /// <summary>
            /// Lies at 0x94 + 12 = 0xA0, matching Addresses.ElevationMask.
            /// </summary>
            public float GPS_ElevationMask;
            public float GPS_MinimumSpeed;

            public float IMUIntegration;                // IMUconfigData
            public float imu2gpsxoffset;
            public float imu2gpsyoffset;
            public float imu2gpszoffset;
            public float imu2selpntxoffset;
            public float imu2selpntyoffset;
            public float imu2selpntzoffset;
            public float Ant2WSSxoffset;
            public float Ant2WSSyoffset;
            public float Ant2WSSzoffset;

            public float imu_location;                      // UNITbasicOptions
            public float imu_roofmount;
            public float imu_rolloffset;
            public float imu_pitchoffset;
            public float imu_yawoffset;
            public float imu_gyrorolloffset;
            public float imu_gyropitchoffset;
            public float imu_gyroyawoffset;
            public float imu_Orientation1;
            public float imu_Orientation2;
            public float imu_wheelspeeds;

            /// <summary>
            /// Takes 40 × 4 = 160 bytes from 0xFC; Helper prints each entry byte-swapped with its
            /// flag bits decoded.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public uint[] CAN_Id1_40;                       // 40 CAN message ID's                  // FC

            public uint BrakeTriggerBlocktime;

            public float serialoutputmode;

            public int dtls;
            public int autodtls;
            public int receiveddtls;

            public DigitalIO_t DigitalIO;

            public float gateWidth;
            /// <summary>
            /// Each gate is 48 bytes, so StartGate, EndGate and the eight SplitGate entries take
            /// 480 bytes after gateWidth.
            /// </summary>
            public VirtualGateDefinition StartGate;
            public VirtualGateDefinition EndGate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public VirtualGateDefinition[] SplitGate;
            public float laptimingCANpulsewidth;            // these must stay in this order for compatibility
            public float laptimingpulsewidth;
            public int laptimingpulsepolarity;
            public float laptimingretriggertime;
            public float laptimingsplittosplit;

            public BrakeTest_t BrakeTest;

            //---- ADAS
            public int AdasMode;
            public float ADASMultiTarget_Unused;
            public float ADASSmoothSpeedThreshold;
            public float ADASSmoothDistance;

            public float lngrangeoffsettarget1;
            public float latrangeoffsettarget1;
            public float lngrangeoffsetsubject;
            public float latrangeoffsetsubject;

            public double ADASoffsetreflanepoint1_latrad;
            public double ADASoffsetreflanepoint1_lngrad;
            public double ADASoffsetreflanepoint1_alt;
            public double ADASoffsetreflanepoint2_latrad;
            public double ADASoffsetreflanepoint2_lngrad;
            public double ADASoffsetreflanepoint2_alt;

            public int KF_StatusBits;
            //---- DGPS
            public int GPS_DGPSmodeRTCM_V3_NTRIP;
            //---------------------------------------------------------------
            public VCIUnit_t imu_WheelSpeed1;
            public VCIUnit_t imu_WheelSpeed2;
            public int NMEAserialoutputrate;
            public uint GGA;
            public uint GLL;
            public uint GSA;
            public uint GST;
            public uint GSV;
            public uint RMC;
            public uint VTG;
            public uint ZDA;
            public uint P_ATT;
            public uint RL_1;

            //----------------------------------------------------------------------
            public float RobotMode;
            public float RobotMode_TrackHeading;
            public double RobotMode_TrackHeading_point1_latrad;
            public double RobotMode_TrackHeading_point1_lngrad;
            public double RobotMode_TrackHeading_point1_alt;
            public double RobotMode_TrackHeading_point2_latrad;
            public double RobotMode_TrackHeading_point2_lngrad;
            public double RobotMode_TrackHeading_point2_alt;

            /// <summary>
            /// The other nine identifiers sit apart from the first forty, at
            /// Addresses.CanTxIdentifiers41To49, and Helper decodes them the same way.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public uint[] CAN_Id41_49;                                      //9x4=36 added to preserve original data // 4A0

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] Spare1;

            public float RobotBlend;

            /// <summary>
            /// These 9 bytes start at 0x4F0, matching Addresses.Ethernet.
            /// </summary>
            public Ethernet_t Ethernet;
            //---------- Reserved space for other settings
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6895)]
            public byte[] Spare2;
            /// <summary>
            /// Sits at 0x1FE8 only because Spare2 is exactly 6895 bytes; Helper reads it without
            /// byte swapping.
            /// </summary>
            public uint Constellations;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Spare3;
            //----------

            public uint MainAppSpecialCode;             // 0x1ff0
            public uint BootloadSpecialCode;            // 0x1ff4
            public uint SerialNumber;                   // 0x1ff8
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] Spare4;                       // 0x1ffc-1ffd
            /// <summary>
            /// Ends at 0x2000, the declared Size, so the field sizes must keep summing to 8192.
            /// </summary>
            public ushort Checksum;                     // 0x1ffe

            public override string ToString()
            {
                // Passes a boxed copy of this struct to Helper, which reflects over its public
                // fields.
                return Helper.GetObjectAsString(this);
            }
        }
        #region Private Structs

        
        /// <summary>
        /// Five 4-byte fields make 20 bytes; each member is stored byte-swapped and swapped back in
        /// ToString.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size=20)]
        public struct CanBus_t       // 20
        {                                               // offsets
            public uint BaudRate_Input;                         // 0
            public float Termination_Input;                     // 4
            public uint BaudRate_Output;                        // 8
            public float Termination_Output;                    // 12
            public float Updaterate;                            // 16

            public override string ToString()
            {
                return string.Format("I/P Baud : {0}, I/P Termination : {1}, O/P Baud : {2}, O/P Termination : {3}, Update Rate : {4}",
                                     BaudAsString(BaudRate_Input),
                                     Maths.ByteSwap(Termination_Input),
                                     BaudAsString(BaudRate_Output), Maths.ByteSwap(Termination_Output),
                                     Maths.ByteSwap(Updaterate));
            }

            /// <summary>
            /// After swapping, bit 31 selects the form. With it set, the low two bytes are shown as
            /// a register pair, so 0x80001C03 gives "Btr0 = 0x1C, Btr1 = 0x03". With it clear, the
            /// value prints as a plain number such as 500000.
            /// </summary>
            private string BaudAsString(uint baud)
            {
                baud = Maths.ByteSwap(baud);
                if ((baud & 0x80000000) == 0x80000000)
                {
                    return "Btr0 = 0x" + ((byte)(baud >> 8)).ToString("X2") + ", Btr1 = 0x" + ((byte)baud).ToString("X2");
                }

                return (baud & ~0x80000000).ToString();
            }
        }

        /// <summary>
        /// Six doubles make 48 bytes: a gate point followed by a reference point. Each stored
        /// byte-swapped, with latitude and longitude in radians, then altitude.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 48)]
        public struct VirtualGateDefinition
        {
            public double LongitudeRadians;                     // 0x00
            public double LatitudeRadians;                      // 0x08
            public double Altitude;                             // 0x10
            public double LongitudeRadiansReference;            // 0x18
            public double LatitudeRadiansReference;             // 0x20
            public double AltitudeReference;                    // 0x28

            public override string ToString()
            {
                // Unset gates print as "Not set"; set ones are converted from radians to minutes
                // for display.
                if (IsValid(this))
                {
                    return string.Format("Latitude : {0}, Longitude : {1}, Altitude : {2}   Reference Lat : {3}, Long : {4}, Alt : {5}",
                        new LatitudeMinutes(Maths.RadiansToMinutes(Maths.ByteSwap(LatitudeRadians))),
                        new LongitudeMinutes(Maths.RadiansToMinutes(Maths.ByteSwap(LongitudeRadians))),
                        new DistanceMetres(Maths.ByteSwap(Altitude)),
                        new LatitudeMinutes(Maths.RadiansToMinutes(Maths.ByteSwap(LatitudeRadiansReference))),
                        new LongitudeMinutes(Maths.RadiansToMinutes(Maths.ByteSwap(LongitudeRadiansReference))),
                        new DistanceMetres(Maths.ByteSwap(AltitudeReference)));
                }

                return "Not set";
            }

            /// <summary>
            /// Rejects a gate whose raw longitude and latitude are both zero. It also rejects one
            /// whose longitude compares Equal to 180 degrees or whose latitude compares Equal to 90
            /// degrees, using Maths.Compare with 1e-11. Anything else counts as set.
            /// </summary>
            public static bool IsValid(VirtualGateDefinition gate)
            {
                // Comparing the raw values with zero needs no swap, because zero has the same
                // bytes in either order.
                if (gate.LongitudeRadians != 0 || gate.LatitudeRadians != 0)
                {
                    if (Maths.Compare(Maths.RadianToDegree(Maths.ByteSwap(gate.LongitudeRadians)), 180, 1e-11) != ValueIs.Equal)
                    {
                        if (Maths.Compare(Maths.RadianToDegree(Maths.ByteSwap(gate.LatitudeRadians)), 90, 1e-11) != ValueIs.Equal)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
        public struct DigitalIO_t         // 12
        {                                           // Offset
            public float InputMode;                         // 0
            public float OutputMode;                        // 4
            public float OutputPpm;                         // 8
        }

        /// <summary>
        /// 48 × 10 gates + 6 × 4 floats = 480 + 24 = 504, the declared Size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 504)]
        public struct LapTiming_t
        {
            public VirtualGateDefinition StartGate;                     // 8 bytes per double * 6 doubles
            public VirtualGateDefinition EndGate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public VirtualGateDefinition[] SplitGate;

            private float GateWidth;
            private float CanPulseWidth;
            private float PulseWidth;
            private float PulsePolarity;
            private float RetriggerTime;
            private float SplitToSplit;
        }

        /// <summary>
        /// Four floats make 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
        public struct BrakeTest_t         // 16
        {
            public float StartSpeed;                        // 0
            public float EndSpeed;                  // 4
            public float CorrectedDistanceAutomatic;
            public float CorrectedDistStartSpeed;
        }

        /// <summary>
        /// Two 4-byte addresses and one byte with Pack = 1 give the declared 9 bytes, with
        /// SlaveMode at offset 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9, CharSet = CharSet.Ansi)]
        public struct Ethernet_t
        {
            public uint MelmevoUnitIp;
            public uint RobotControllerIp;
            public byte SlaveMode;

            public override string ToString()
            {
                // Both addresses are swapped before formatting. SlaveMode is a single byte, so it
                // is checked against EthernetSlaveMode as stored.
                return "Melmevo unit IP : " + GetIpAddress(Maths.ByteSwap(MelmevoUnitIp)) + ", Destination IP : " +
                       GetIpAddress(Maths.ByteSwap(RobotControllerIp)) + ", Mode : " +
                       (Enum.IsDefined(typeof(EthernetSlaveMode), SlaveMode)
                           ? string.Format("{0}", (EthernetSlaveMode)SlaveMode)
                           : string.Format("{0}", EthernetSlaveMode.Off));
            }

            /// <summary>
            /// Splits the swapped address most significant byte first, so 0x0A000001 prints as
            /// "10:0:0:1".
            /// </summary>
            private string GetIpAddress(uint address)
            {
                return string.Format("{0}:{1}:{2}:{3}", (byte)(address >> 24), (byte)(address >> 16),
                                     (byte)(address >> 8), (byte)(address));
            }
        }
        #endregion

        #region SwapByteOrder

        /// <summary>
        /// Reverses the byte order of a boxed integer or floating-point value of 2, 4 or 8 bytes.
        /// Any other type, including byte, arrays and structs, comes back unchanged.
        /// </summary>
        private static object SwapByteOrder(object o)
        {
            if (o is short) { o = Maths.ByteSwap((short)o); }
            else if (o is ushort) { o = Maths.ByteSwap((ushort)o); }
            else if (o is int) { o = Maths.ByteSwap((int)o); }
            else if (o is uint) { o = Maths.ByteSwap((uint)o); }
            else if (o is long) { o = Maths.ByteSwap((long)o); }
            else if (o is ulong) { o = Maths.ByteSwap((ulong)o); }
            else if (o is float) { o = Maths.ByteSwap((float)o); }
            else if (o is double) { o = Maths.ByteSwap((double)o); }
            return o;
        }

        #endregion

        /// <summary>
        /// Gets the VB3i Eeprom as a string
        /// </summary>
        /// <returns>Eeprom as a string</returns>
        public override string ToString()
        {
            return Helper.GetObjectAsString(this);
        }

        internal class Helper
        {
            /// <summary>
            /// Builds one entry per public field, in the order GetFields returns them. The case
            /// labels match field names as strings, so renaming one of those fields in
            /// EepromDefinition sends it to the default branch.
            /// </summary>
            internal static string GetObjectAsString(object o)
            {
                StringBuilder sb = new StringBuilder();

                foreach (System.Reflection.FieldInfo field in o.GetType().GetFields())
                {
                    switch (field.Name)
                    {
                        case "EepromVersionString":
                        case "EepromVersionDate":
                        case "EepromVersionTime":
                        {
                            // The copy stops at the first zero byte, so characters after the
                            // terminator are not shown. temp keeps its full length, with the rest
                            // left zero.
                            sbyte[] val = (sbyte[])field.GetValue(o);
                            byte[] temp = new byte[val.Length];
                            for (int i = 0; i < val.Length; i++)
                            {
                                temp[i] = (byte)val[i];
                                if (temp[i] == 0) { break; }
                            }
                            sb.AppendLine(field.Name + " : " + new ASCIIEncoding().GetString(temp) + Environment.NewLine);
                            break;
                        }
                        case "CAN_Id1_40":
                        case "CAN_Id41_49":
                        {
                            // Each identifier is swapped, then bit 31 is reported as XTD and bit
                            // 29 as In Use. The mask 0x9FFFFFFF clears bits 29 and 30 but keeps
                            // bit 31 in the printed ID. For example, 0xA0000123 prints ID
                            // 0x80000123, XTD True, In Use True.
                            uint[] val = (uint[])field.GetValue(o);
                            sb.AppendLine(field.Name ?? "");
                            foreach (uint uint32 in val)
                            {
                                uint temp = Maths.ByteSwap(uint32);
                                sb.AppendLine(string.Format("   ID : 0x{0}, XTD : {1}, In Use : {2}", (temp & 0x9FFFFFFF).ToString("X8"),
                                    (temp & 0x80000000) == 0x80000000, (temp & 0x20000000) == 0x20000000));
                            }
                            sb.AppendLine();
                            break;
                        }
                        case "Constellations":
                        {
                            uint val = (uint)field.GetValue(o);
                            // The Beidou combination is tested first, so a value containing both
                            // sets, such as 0x0F, reports BEIDOU. A value holding neither full set
                            // prints as hex.
                            if ((val & (uint)ConstellationTypes.GpsGalileoBeidou) == (uint)ConstellationTypes.GpsGalileoBeidou)
                            {
                                sb.AppendLine(field.Name + " : BEIDOU");
                            }
                            else if ((val & (uint)ConstellationTypes.GpsGalileoGlonass) == (uint)ConstellationTypes.GpsGalileoGlonass)
                            {
                                sb.AppendLine(field.Name + " : GLONASS");
                            }
                            else
                            {
                                sb.AppendLine(field.Name + " : " + "0x" + val.ToString("X8"));
                            }

                            sb.AppendLine();
                            break;
                        }
                        case "GPS_DGPSmode":
                        {
                            DgpsMode mode = DgpsMode.None;
                            // The stored float is swapped and truncated to int. 6, 7 and 8 map to
                            // named members explicitly; any other number is cast straight to
                            // DgpsMode, whether or not a member has that value.
                            switch ((int)Maths.ByteSwap((float)field.GetValue(o)))
                            {
                                case 6: mode = DgpsMode.MovingBaseBase; break;
                                case 7: mode = DgpsMode.MovingBaseRover; break;
                                case 8: mode = DgpsMode.Topnet; break;
                                default: mode = (DgpsMode)((int)Maths.ByteSwap((float)field.GetValue(o))); break;
                            }


                            sb.AppendLine(field.Name + " : " + mode.LocalisedString(false) + Environment.NewLine);
                            break;
                        }
                        case "imu_WheelSpeed1":
                        case "imu_WheelSpeed2":
                        {
                            VCIUnit_t val = (VCIUnit_t)field.GetValue(o);
                            // If the swapped value exceeds 0x1FFFFFFF, the largest 29-bit CAN
                            // identifier, the unswapped RequestID is used instead.
                            var id = (int)Maths.ByteSwap(val.RequestID);
                            if (id > 0x1FFFFFFF)
                            {
                                id = Convert.ToInt32(val.RequestID);
                            }
                            // Bit 7 of RequestDirection set means Intel byte order; otherwise the
                            // signal is treated as Motorola.
                            var isIntel = (val.RequestDirection & (0x80)) == 0x80;
                            int startPos = val.RequestPositionStart;
                            if (!isIntel)
                            {
                                // For Motorola signals the start bit is mirrored across the 8
                                // bytes while keeping its bit within the byte: start = 8 × (7 −
                                // byte) + bit. So 7 gives 56 − 0 + 7 = 63, 15 gives 56 − 16 + 15 =
                                // 55, and 63 gives 56 − 112 + 63 = 7.
                                startPos = 56 - ((startPos / 8) * 16);
                                startPos += val.RequestPositionStart;
                            }
                            sb.AppendLine(string.Format("{0} : ID : 0x{1}, Start : {2}, Length : {3}, Format : {4}, DLC : {5}, Scale : {6}, Offset : {7}{8}",
                            field.Name, id.ToString("X8"), (byte)startPos, val.RequestLength, 
                            isIntel ? "Intel" : "Motorola", val.DLC, Maths.ByteSwap(val.Scale), Maths.ByteSwap(val.Offset), Environment.NewLine));

                            break;
                        }
                        case "SplitGate" :
                        {
                            // Each split gate prints through VirtualGateDefinition.ToString, so
                            // unset ones show "Not set".
                            VirtualGateDefinition[] gates = (VirtualGateDefinition[])field.GetValue(o);

                            sb.AppendLine("Split Gates");
                            foreach (var vg in gates)
                            {
                                sb.AppendLine(string.Format("   {0}", vg));
                            }

                            sb.AppendLine();
                            break;
                        }
                        default:
                        {
                            // Fields with no named case are swapped by SwapByteOrder when they are
                            // plain numbers. Structs pass through unchanged and print through
                            // their own ToString, which for CanBus_t, VirtualGateDefinition and
                            // Ethernet_t does its own swapping.
                            sb.AppendLine(field.Name + " : " + SwapByteOrder(field.GetValue(o)).ToString() + Environment.NewLine);
                            break;
                        }
                    }
                }

                return sb.ToString();
            } 
        }
        #endregion
    }
}
