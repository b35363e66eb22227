/*
 * Describes, as sequential Pack = 1 marshalling classes, the byte images of an 8192-byte main
 * EEPROM in layouts 0x8001, 0x8002 and 0x8003 (EepromDefinition) and of a 32768-byte extra EEPROM,
 * along with absolute Addresses and the FixedLocations regions. Helper prints an EepromDefinition
 * by reflecting over its public fields, and skips any field whose EepromPropertyAttribute names a
 * newer layout than the object's own. ConvertEeepromData parses a buffer as EepromDefinition and
 * reads its EepromLayout word. It then patches the fields that differ between the source and
 * target layouts and, for a supported pair, hands back a re-serialized buffer. Field order, array
 * sizes and padding must stay in step with the Addresses constants.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;

using Melmevo.Core;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using VBox4;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// VBox EEPROM definition
    /// </summary>
    public class VBox3iv3
    {
        /// <summary>
        /// Addresses of each variable in EEPROM
        /// </summary>
        public struct Addresses
        {
            /// <summary>Address of start of digital output channel data in eeprom</summary>
            public const int DigitalOutput = 728;
            /// <summary>Address of start of first channel CAN message</summary>
            public const int ImuWheelSpeed1 = 800;
            /// <summary>Address of start of second channel CAN message</summary>
            public const int ImuWheelSpeed2 = 816;
            /// <summary>Address of start of CAN bus settings in eeeprom</summary>
            public const int CanBusSettings = 1280;
            /// <summary>Address of start of CAN orientation setting in eeeprom</summary>
            public const int CanOrientation = 1284;
            /// <summary>Address of start of Dual Antenna Configuration settings in EEPROM</summary>
            public const int DualAntennaConfiguration = 1304;
            /// <summary>Address of start of Dual Antenna offset in eeeprom</summary>
            public const int DualAntennaOrientation = 1312;
            /// <summary>Address of start of Dual Antenna alignment in eeeprom</summary>
            public const int DualAntennaAlignment = 1316;
            /// <summary>Address of start of Dual Antenna level in eeeprom</summary>
            public const int DualAntennaLevel = 1320;
            /// <summary>Address of start of Dual Antenna alignment speed in eeeprom</summary>
            public const int AlignmentSpeedMetresPerSecond = 1364;
            /// <summary>Address of start of Robot Configuration (RDP, ABD) in EEPROM</summary>
            public const int RobotConfiguration = 3992;
            /// <summary>Address of start of GNSS settings in EEPROM</summary>
            public const int GnssSettings = 4104;
            /// <summary>Address of start of GNSS Optimisation setting in EEPROM</summary>
            public const int GnssOptimisation = 4116;
            /// <summary>Address of start of IMU Integration settings in EEPROM</summary>
            public const int ImuIntegrationSetting = 4144;
            /// <summary>Address of start of Ant2Wss setting in EEPROM</summary>
            public const int Ant2Wss = 4192;
            /// <summary>Address of start of Uwb2Imu setting in EEPROM</summary>
            public const int Uwb2Imu = 4256;
            /// <summary>
            /// This constant is declared after Uwb2Imu, yet 4216 lies between Ant2Wss (4192) and
            /// Uwb2Imu (4256). It is 4192 + 24, the offset right after the third lever arm in
            /// ImuIntegrationSettings_Layout_0x8001, when each LeverArmOffsets_t takes 24 bytes as
            /// the 48-byte gap from ImuIntegrationSetting (4144) to Ant2Wss implies for two of
            /// them.
            /// </summary>
            public const int ImuIntegrationEnabled = 4216;
            /// <summary>Address of start of ADAS settings in EEPROM</summary>
            public const int Adas = 4280;
            /// <summary>Address of start of ADAS CAN in EEPROM</summary>
            public const int CanId301 = 7616;
            /// <summary>Address of start of ADAS fixed CAN messages</summary>
            public const int AdasCan = 7652;

            /// <summary>
            /// Offset 1, right after the one-byte LocationZero. FixedLocations records 0x41 = 65
            /// bytes from here, exactly the 25 + 20 + 20 bytes of the three version text arrays, so
            /// the fixed region ends at offset 66, just before padding1.
            /// </summary>
            internal const int EepromVersion = 0x0001;
            /// <summary>
            /// 0x2C4 = 708. With Pack = 1, LocationZero through padding1 take 68 bytes and the two
            /// debug words bring that to 0x4C = 76. spare1 then fills the remaining (708 − 76) / 4
            /// = 158 words, so BootloadSpecialCode starts exactly here.
            /// </summary>
            internal const int BootloadSpecialCode = 0x2C4;
            /// <summary>
            /// 0x1000 = 4096 is the start of the 0x5000 region block in every 8192-byte layout, and
            /// the four-byte SerialNumber ends at 0x1004.
            /// </summary>
            internal const int SerialNumber = 0x1000;
            internal const int UnitType = 0x1004;
            /// <summary>
            /// These are two bytes at 0x1005 and 0x1006. The layout classes follow them with a
            /// one-byte Checksum4096Padding, so GnssSettings starts at 0x1008 = 4104, the value of
            /// Addresses.GnssSettings.
            /// </summary>
            internal const int Checksum_4096 = 0x1005;
            /// <summary>
            /// 0x1FF8 = 8184. The last eight bytes of the 8192-byte image are this UInt16,
            /// MainAppSpecialCode at 0x1FFA, two padding bytes at 0x1FFC and the UInt16 Checksum at
            /// 0x1FFE, ending exactly at 0x2000. ConvertEeepromData and GetObjectAsString rely on
            /// this word sitting here in every layout.
            /// </summary>
            internal const int EepromLayout = 0x1FF8;
            internal const int MainAppSpecialCode = 0x1FFA;
            internal const int Checksum = 0x1FFE;
        }

        /// <summary>
        /// CAN02 channel count  32
        /// </summary>
        private const int __CAN02_channelcount = 32;

        /// <summary>
        /// InternalADC channel count  4
        /// </summary>
        private const int __InternalADC_channelcount = 4;

        /// <summary>
        /// KalmanFilterAttitude channel count  8
        /// </summary>
        private const int __KalmanFilterAttitude_channelcount = 8;

        /// <summary>
        /// SerialIMU04 channel count  7
        /// </summary>
        private const int __SerialIMU04_channelcount = 7;

        /// <summary>
        /// SerialIMU05 channel count  7
        /// </summary>
        private const int __SerialIMU05_channelcount = 7;

        /// <summary>
        /// dantmodule channel count  17
        /// </summary>
        private const int __dantmodule_channelcount = 17;

        /// <summary>
        /// GNSSData channel count  32
        /// </summary>
        private const int __GNSSData_channelcount = 32;

        /// <summary>
        /// GNSSExtra channel count  18
        /// </summary>
        private const int __GNSSExtra_channelcount = 18;

        /// <summary>
        /// GNSSEvent channel count  6
        /// </summary>
        private const int __GNSSEvent_channelcount = 6;

        /// <summary>
        /// PreKalmanFilter channel count  8
        /// </summary>
        private const int __PreKalmanFilter_channelcount = 8;

        /// <summary>
        /// ADASSubject channel count  32
        /// </summary>
        private const int __ADASSubject_channelcount = 32;

        /// <summary>
        /// ADASStaticTarget1 channel count  17
        /// </summary>
        private const int __ADASStaticTarget1_channelcount = 17;

        /// <summary>
        /// ADASStaticTarget2 channel count  17
        /// </summary>
        private const int __ADASStaticTarget2_channelcount = 17;

        /// <summary>
        /// ADASStaticTarget3 channel count  17
        /// </summary>
        private const int __ADASStaticTarget3_channelcount = 17;

        /// <summary>
        /// ADASLane_sv channel count  16
        /// </summary>
        private const int __ADASLane_sv_channelcount = 16;

        /// <summary>
        /// ADASLane_tv channel count  12
        /// </summary>
        private const int __ADASLane_tv_channelcount = 12;

        /// <summary>
        /// ADASSignPosts channel count  30
        /// </summary>
        private const int __ADASSignPosts_channelcount = 30;

        /// <summary>
        /// SoundMeter channel count  4
        /// </summary>
        private const int __SoundMeter_channelcount = 4;

        /// <summary>
        /// SteeringWheelSensor channel count  4
        /// </summary>
        private const int __SteeringWheelSensor_channelcount = 4;

        /// <summary>
        /// WeatherStation channel count  7
        /// </summary>
        private const int __WeatherStation_channelcount = 7;

        /// <summary>
        /// GNSSExtra2 channel count  3
        /// </summary>
        private const int __GNSSExtra2_channelcount = 3;

        /// <summary>
        /// MoreDebugData channel count  7
        /// </summary>
        private const int __MoreDebugData_channelcount = 7;

        /// <summary>
        /// maxModules__ 16
        /// </summary>
        private const int __maxModules__ = 16;

        /// <summary>
        /// maxModuleChannels_Physical__ 16
        /// </summary>
        private const int __maxModuleChannels_Physical__ = 16;

        /// <summary>
        /// Number of Can Tx identifiers used by the ADAS option.
        /// </summary>
        public const int NumberOfAdasCanTxIdentifiers = 94;

        /// <summary>
        /// New EEPROM format
        /// </summary>
        public const ushort CurrentEepromLayout = 0x8003;

        /// <summary>
        /// New Extra EEPROM format
        /// </summary>
        public const ushort CurrentExtraEepromLayout = 0x8005;

        /// <summary>Internal UWB-IMU</summary>
        public static readonly LeverArmOffsets_t InternalVipsUwb2Imu = new LeverArmOffsets_t { X = 0, Y = 0.009, Z = 0.049 };
        /// <summary>External UWB-IMU</summary>
        public static readonly LeverArmOffsets_t ExternalVipsUwb2Imu = new LeverArmOffsets_t { X = 0, Y = 0, Z = 0 };

        /// <summary>
        /// List of memory locations that do not change and should be recorded in any EEPROM if different to the current (used by the storage area in an EEPROM)
        /// </summary>
        public static readonly List<FixedLocation> FixedLocations = new List<FixedLocation>
        {
            new FixedLocation(Addresses.EepromVersion, 0x41), // Including HpsDataMode
            new FixedLocation(Addresses.BootloadSpecialCode, Marshal.SizeOf(typeof(BootloadSpecialCode_t))),
            new FixedLocation(Addresses.SerialNumber, Marshal.SizeOf(typeof(Int32))),
            new FixedLocation(Addresses.UnitType, Marshal.SizeOf(typeof(byte))),
            new FixedLocation(Addresses.Checksum_4096, 2),
            new FixedLocation(Addresses.EepromLayout, Marshal.SizeOf(typeof(UInt16))),
            new FixedLocation(Addresses.MainAppSpecialCode, Marshal.SizeOf(typeof(UInt16))),
            new FixedLocation(Addresses.Checksum, Marshal.SizeOf(typeof(UInt16)))
        };

        /// <summary>
        /// Returns all the public members as a string
        /// </summary>
        /// <returns>All the public members as a string</returns>
        public override string ToString()
        {
            // Helper here resolves to the nested VBox3iv3.Helper. Its GetObjectAsString formats
            // only EepromDefinition instances and returns a fixed message for any other object,
            // this outer class included.
            return Helper.GetObjectAsString(this);
        }

        /// <summary>
        /// Extra EEPROM definition
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 0x8000)]
        public class ExtraEepromDefinition
        {
            #region Public members
            #region Position 0
            /// <summary>
            /// The class is marshalled with Pack = 1 and Size = 0x8000, so the image spans 32768
            /// bytes with no alignment gaps between fields. Every field is readonly, so C# code
            /// cannot assign it after construction, and values arrive when the object is built from
            /// bytes.
            /// </summary>
            public readonly UInt32 LocationZero;
            public readonly UInt32 Alignment;
            #endregion

            #region 0x4040
            /// <summary>
            /// 16 × 2 = 32 entries. Each module block here pairs an _EEPROM array with a Settings
            /// array of the same SizeConst, and the CAN02 pair is sized from the physical channel
            /// maximum.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __maxModuleChannels_Physical__ * 2)]
            public readonly phantommoduledataStoreEEprom_t[] CAN02_ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __maxModuleChannels_Physical__ * 2)]
            public readonly phantommoduledataStoreSettings_t[] CAN02_ModuleStore;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __InternalADC_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] InternalADCModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __InternalADC_channelcount)]
            public readonly phantommoduledataStoreSettings_t[] InternalADCModuleStore;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __KalmanFilterAttitude_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] KalmanFilterAttitudeModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __KalmanFilterAttitude_channelcount)]
            public readonly phantommoduledataStoreSettings_t[] KalmanFilterAttitudeModuleStore;

            /// <summary>
            /// 7 + 1 = 8 entries. Several modules in this block reserve one entry beyond their
            /// channel count in this way.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __SerialIMU04_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] SerialIMU04ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __SerialIMU04_channelcount + 1)]
            public readonly phantommoduledataStoreSettings_t[] SerialIMU04ModuleStore;

            /// <summary>
            /// A literal 8 is used here rather than a constant expression, which gives the same
            /// count as __SerialIMU05_channelcount + 1.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public readonly phantommoduledataStoreEEprom_t[] SerialIMU05ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public readonly phantommoduledataStoreSettings_t[] SerialIMU05ModuleStore;

            /// <summary>
            /// 17 + 1 = 18 entries for each of the two dual antenna arrays.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __dantmodule_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] DantModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __dantmodule_channelcount + 1)]
            public readonly phantommoduledataStoreSettings_t[] DantModuleStore;

            /// <summary>
            /// From here the GNSS, pre-filter and ADAS arrays have only the _EEPROM half, with no
            /// matching Settings array.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __GNSSData_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] GNSSDataModuleStore_EEPROM;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __GNSSExtra_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] GNSSExtraModuleStore_EEPROM;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __GNSSEvent_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] GNSSEventModuleStore_EEPROM;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __PreKalmanFilter_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] PreKalmanFilterModuleStore_EEPROM;

            /// <summary>
            /// All three target arrays take the ADASSubject count, 32 entries each, not a
            /// target-specific constant.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASSubject_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASTarget1ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASSubject_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASTarget2ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASSubject_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASTarget3ModuleStore_EEPROM;

            /// <summary>
            /// 17 + 1 = 18 entries for each static target.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASStaticTarget1_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] ADASStaticTarget1ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASStaticTarget2_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] ADASStaticTarget2ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASStaticTarget3_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] ADASStaticTarget3ModuleStore_EEPROM;

            /// <summary>
            /// Three subject lane arrays of 16 entries come first, followed by three target lane
            /// arrays of 12.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASLane_sv_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASSubjectLaneP1ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASLane_sv_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASSubjectLaneP2ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASLane_sv_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASSubjectLaneP3ModuleStore_EEPROM;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASLane_tv_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASTarget1LaneP1ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASLane_tv_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASTarget2LaneP1ModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASLane_tv_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASTarget3LaneP1ModuleStore_EEPROM;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __ADASSignPosts_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] ADASSignPostModuleStore_EEPROM;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __SteeringWheelSensor_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] SteeringWheelSensorModuleStore_EEPROM;

            /// <summary>
            /// Two sound meter modules, each with a 4-entry _EEPROM array and a 4-entry Settings
            /// array, are stored module by module.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __SoundMeter_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] SoundMeterModule1Store_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __SoundMeter_channelcount)]
            public readonly phantommoduledataStoreSettings_t[] SoundMeterModule1Store;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __SoundMeter_channelcount)]
            public readonly phantommoduledataStoreEEprom_t[] SoundMeterModule2Store_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __SoundMeter_channelcount)]
            public readonly phantommoduledataStoreSettings_t[] SoundMeterModule2Store;

            /// <summary>
            /// 7 + 1 = 8 entries for each weather station array.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __WeatherStation_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] WeatherStationModuleStore_EEPROM;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __WeatherStation_channelcount + 1)]
            public readonly phantommoduledataStoreSettings_t[] WeatherStationModuleStore;


            /// <summary>
            /// 3 + 1 = 4 entries. This array closes the block that starts under the 0x4040 region.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __GNSSExtra2_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] GNSSExtra2ModuleStore_EEPROM;
            #endregion

            #region 0x8000
            /// <summary>
            /// 1452 words = 5808 bytes of reserved space. Changing this count moves every field
            /// after it.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 1452)]
            private readonly UInt32[] spare;

            /// <summary>
            /// 7 + 1 = 8 entries.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = __MoreDebugData_channelcount + 1)]
            public readonly phantommoduledataStoreEEprom_t[] MoreDebugDataModuleStore_EEPROM;

            /// <summary>256 CAN channels stored in EEPROM</summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 256)]
            public readonly phantommoduledataStoreEEprom_t[] CANModuleStore_EEPROM;
            /// <summary>256 CAN channels stored in EEPROM</summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 256)]
            public readonly phantommoduledataStoreSettings_t[] CANModuleStore;

            /// <summary>Tx canbus id values for 02 modules</summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
            public readonly CAN02_extrasettings_t[] CAN02_moduleEEprom;

            /// <summary>Module control buffers</summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
            public readonly modulecontrol_t[] physicalmodulecontrol;
            #endregion

            #region And on to the end
            /// <summary>
            /// The image ends with this UInt16, SpecialCode, two padding bytes and the UInt16
            /// Checksum, 10 bytes in all.
            /// </summary>
            public readonly UInt16 EepromLayout;

            /// <summary>
            /// This is four bytes here, whereas the 8192-byte layouts keep a two-byte UInt16
            /// MainAppSpecialCode in the matching place.
            /// </summary>
            private readonly Int32 SpecialCode;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] ChecksumPadding;
            private readonly UInt16 Checksum;
            #endregion
            #endregion

            #region Public methods
            /// <summary>
            /// Returns all the public members of VBox3 as a string
            /// </summary>
            /// <returns>All the public members of VBox3 as a string</returns>
            public override string ToString()
            {
                // Qualified as VBox4.Helper, a different class from the nested VBox3iv3.Helper
                // that the other ToString overrides here call.
                return VBox4.Helper.GetObjectAsString(this);
            }
            #endregion
        }
        /// <summary>
        /// Three spaces that GetEepromDataAsString puts in front of each CAN pass-through entry so
        /// they read as indented under their heading.
        /// </summary>
        const string SEPARATOR = "   ";



        /// <summary>
        /// EEPROM layout version 0x8001
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 8192)]
        private class EepromLayout_0x8001
        {
            #region Public members

            /// <summary>
            /// Offset 0. The three version text arrays follow at offset 1, which is
            /// Addresses.EepromVersion.
            /// </summary>
            public byte LocationZero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;
            /// <summary>
            /// Two bytes that bring the header to 68 bytes, so the two UInt32 debug words sit at
            /// 0x44 and 0x48 and spare1 starts at 0x4C.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] padding1;
            #region 0x4000

            private readonly UInt32 DebugBits1;
            private readonly UInt32 DebugBits2;
            /// <summary>
            /// (0x2C4 − 0x4C) / 4 = (708 − 76) / 4 = 158 words. The divisor is the four-byte
            /// element size, so this count must change if anything before it grows or shrinks.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (0x2C4 - 0x4C) / 4)]
            private readonly UInt32[] spare1;       // Leave space
            /// <summary>
            /// This field starts at 0x2C4. With the three Int32 DTLS values after it and
            /// DigitalOutput at Addresses.DigitalOutput (728), the addresses fit only if this
            /// struct marshals to 728 − 708 − 12 = 8 bytes.
            /// </summary>
            private readonly BootloadSpecialCode_t BootloadSpecialCode;
            // Leave a gap here
            public Int32 Dtls;
            public Int32 AutoDtls;
            public Int32 ReceivedDtls;
            // Leave a gap here until 1kb boundary
            public DigitalOutput_t DigitalOutput;              // 1 channel
            /// <summary>
            /// Addresses.ImuWheelSpeed1 and ImuWheelSpeed2 are 800 and 816. These two adjacent
            /// fields match them only while Can02Data_t marshals to 16 bytes and DigitalOutput_t to
            /// 800 − 728 = 72.
            /// </summary>
            public Can02Data_t ImuWheelSpeed1;                 // 1 channel
            public Can02Data_t ImuWheelSpeed2;                 // 1 channel
            public LoggerSettings_t LoggerSettings;            // 1 channel
            public Int32 BrakeTriggerBlockTime;                // 1 channel
            public TelemetrySettings_t TelemetrySettings;      // 1 channel
            public Int32 Imu_WheelSpeedFromCan;                // 1 channel
            public ChannelInfo_t Imu_WheelSpeedModuleChannel1; // 1 channel
            public ChannelInfo_t Imu_WheelSpeedModuleChannel2; // 1 channel
            /// <summary>
            /// 89 words = 356 bytes reserved before CanBusSettings, which must start at
            /// Addresses.CanBusSettings (1280).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 89)]
            private readonly UInt32[] spare2;       // Leave space
            /// <summary>
            /// Starts at Addresses.CanBusSettings (1280), and Addresses.CanOrientation (1284) is
            /// four bytes into it. DantConfig must begin at 1304, so CanBusSettings_t must take 24
            /// bytes.
            /// </summary>
            public CanBusSettings_t CanBusSettings;
            /// <summary>
            /// This layout uses the 0x8001 dual antenna struct. The 0x8002 and 0x8003 layouts put
            /// DantConfig_t at this position instead, and ConvertEeepromData reads these bytes
            /// through that newer type whatever the source layout.
            /// </summary>
            public DantConfig0x8001_t DantConfig;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public CanPassThrough_t[] CanPassThrough;
            /// <summary>
            /// 640 words = 2560 bytes kept free after the pass-through array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
            private readonly UInt32[] spare3;          // Leave lots of space as that structure is floating at the moment
            /// <summary>
            /// Starts at Addresses.RobotConfiguration (3992). SerialNumber follows with no spacer,
            /// so it lands on 0x1000 only if RobotConfig_t marshals to exactly 4096 − 3992 = 104
            /// bytes.
            /// </summary>
            public RobotConfig_t RobotConfig;
            // Leave a gap here until 4kb boundary

            #endregion // 0x4000

            #region 0x5000

            public Int32 SerialNumber;
            public byte UnitType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] Checksum_4096;
            private readonly byte Checksum4096Padding;

            /// <summary>
            /// Starts at Addresses.GnssSettings (4104), and Addresses.GnssOptimisation (4116) lies
            /// 12 bytes into it. ImuIntegrationSettings must follow at 4144, so the addresses hold
            /// only if GnssSettings_t is 4144 − 4104 = 40 bytes.
            /// </summary>
            public GnssSettings_t GnssSettings;

            /// <summary>
            /// This is the 0x8001 struct, 136 bytes from 4144 to Addresses.Adas (4280). In this
            /// layout the bytes later read as Uwb2Imu are part of its padding array.
            /// </summary>
            public ImuIntegrationSettings_Layout_0x8001 ImuIntegrationSettings;

            /// <summary>
            /// Runs from Addresses.Adas (4280) up to CanId301 at 7616, so ADAS_EEprom_t spans 3336
            /// bytes in this position.
            /// </summary>
            public ADAS_EEprom_t AdasSettings;

            /// <summary>
            /// CanId301 starts at Addresses.CanId301 (7616). The run CanId301 to CanId378 holds
            /// 0x378 − 0x301 + 1 = 120 fields.
            /// </summary>
            public CanId_t CanId301;
            public CanId_t CanId302;
            public CanId_t CanId303;
            public CanId_t CanId304;
            public CanId_t CanId305;
            public CanId_t CanId306;
            public CanId_t CanId307;
            public CanId_t CanId308;
            public CanId_t CanId309;
            public CanId_t CanId30A;
            public CanId_t CanId30B;
            public CanId_t CanId30C;
            public CanId_t CanId30D;
            public CanId_t CanId30E;
            public CanId_t CanId30F;
            public CanId_t CanId310;
            public CanId_t CanId311;
            public CanId_t CanId312;
            public CanId_t CanId313;
            public CanId_t CanId314;
            public CanId_t CanId315;
            public CanId_t CanId316;
            public CanId_t CanId317;
            public CanId_t CanId318;
            public CanId_t CanId319;
            public CanId_t CanId31A;
            public CanId_t CanId31B;
            public CanId_t CanId31C;
            public CanId_t CanId31D;
            public CanId_t CanId31E;
            public CanId_t CanId31F;
            public CanId_t CanId320;
            public CanId_t CanId321;
            public CanId_t CanId322;
            public CanId_t CanId323;
            public CanId_t CanId324;
            public CanId_t CanId325;
            public CanId_t CanId326;
            public CanId_t CanId327;
            public CanId_t CanId328;
            public CanId_t CanId329;
            public CanId_t CanId32A;
            public CanId_t CanId32B;
            public CanId_t CanId32C;
            public CanId_t CanId32D;
            public CanId_t CanId32E;
            public CanId_t CanId32F;
            public CanId_t CanId330;
            public CanId_t CanId331;
            public CanId_t CanId332;
            public CanId_t CanId333;
            public CanId_t CanId334;
            public CanId_t CanId335;
            public CanId_t CanId336;
            public CanId_t CanId337;
            public CanId_t CanId338;
            public CanId_t CanId339;
            public CanId_t CanId33A;
            public CanId_t CanId33B;
            public CanId_t CanId33C;
            public CanId_t CanId33D;
            public CanId_t CanId33E;
            public CanId_t CanId33F;
            public CanId_t CanId340;
            public CanId_t CanId341;
            public CanId_t CanId342;
            public CanId_t CanId343;
            public CanId_t CanId344;
            public CanId_t CanId345;
            public CanId_t CanId346;
            public CanId_t CanId347;
            public CanId_t CanId348;
            public CanId_t CanId349;
            public CanId_t CanId34A;
            public CanId_t CanId34B;
            public CanId_t CanId34C;
            public CanId_t CanId34D;
            public CanId_t CanId34E;
            public CanId_t CanId34F;
            public CanId_t CanId350;
            public CanId_t CanId351;
            public CanId_t CanId352;
            public CanId_t CanId353;
            public CanId_t CanId354;
            public CanId_t CanId355;
            public CanId_t CanId356;
            public CanId_t CanId357;
            public CanId_t CanId358;
            public CanId_t CanId359;
            public CanId_t CanId35A;
            public CanId_t CanId35B;
            public CanId_t CanId35C;
            public CanId_t CanId35D;
            public CanId_t CanId35E;
            public CanId_t CanId35F;
            public CanId_t CanId360;
            public CanId_t CanId361;
            public CanId_t CanId362;
            public CanId_t CanId363;
            public CanId_t CanId364;
            public CanId_t CanId365;
            public CanId_t CanId366;
            public CanId_t CanId367;
            public CanId_t CanId368;
            public CanId_t CanId369;
            public CanId_t CanId36A;
            public CanId_t CanId36B;
            public CanId_t CanId36C;
            public CanId_t CanId36D;
            public CanId_t CanId36E;
            public CanId_t CanId36F;
            public CanId_t CanId370;
            public CanId_t CanId371;
            public CanId_t CanId372;
            public CanId_t CanId373;
            public CanId_t CanId374;
            public CanId_t CanId375;
            public CanId_t CanId376;
            public CanId_t CanId377;
            public CanId_t CanId378;

            /// <summary>
            /// Follows the 120 CAN identifiers. With CanId_t at 4 bytes, these two Int32 values sit
            /// at 7616 + 480 = 8096 and 8100.
            /// </summary>
            public Int32 Adc500Hz;
            public Int32 DebugCanOutput;

            /// <summary>
            /// 20 words = 80 bytes, and 8104 + 80 = 8184 = 0x1FF8. So EepromLayout lands at
            /// Addresses.EepromLayout when each CanId_t is 4 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            private readonly UInt32[] spare4;
            public readonly UInt16 EepromLayout;
            private readonly UInt16 MainAppSpecialCode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] ChecksumPadding;
            /// <summary>
            /// The last two bytes of the 8192-byte image, at 0x1FFE, after two padding bytes at
            /// 0x1FFC.
            /// </summary>
            private readonly UInt16 Checksum;
            #endregion

            #region Public methods
            /// <summary>
            /// Returns all the public members of VBox3 as a string
            /// </summary>
            /// <returns>All the public members of VBox3 as a string</returns>
            public override string ToString()
            {
                // Like VBox3iv3.ToString, this goes through the nested Helper, which formats only
                // EepromDefinition objects, so for this class the fixed message comes back.
                return Helper.GetObjectAsString(this);
            }
            #endregion
            #endregion
        }


        /// <summary>
        /// Structure of DANT configuration in EEPROM
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DantConfig0x8001_t
        {
            /// <summary>
            /// Stored as a Single. ToString treats exactly 0 as disabled and any other value as
            /// enabled.
            /// </summary>
            public Single Enabled;
            public Single Separation;
            /// <summary>
            /// With the struct at Addresses.DualAntennaConfiguration (1304), Enabled and Separation
            /// take 1304 to 1311 and this Single sits at 1312, matching DualAntennaOrientation.
            /// Alignment and Level follow at 1316 and 1320. ToString prints 0 as Pitch and any
            /// other value as Roll.
            /// </summary>
            public Single Orientation;
            public Single Alignment;
            public Single Level;
            /// <summary>
            /// These are eight Singles of lateral and longitudinal offsets, for the centre of
            /// gravity and each wheel in turn. ToString shows a value equal to ENUpoint_t.NotSet as
            /// Not set.
            /// </summary>
            public Single COG_Slip_Lat;
            public Single COG_Slip_Lng;
            public Single FL_Slip_Lat;
            public Single FL_Slip_Lng;
            public Single FR_Slip_Lat;
            public Single FR_Slip_Lng;
            public Single RL_Slip_Lat;
            public Single RL_Slip_Lng;
            public Single RR_Slip_Lat;
            public Single RR_Slip_Lng;
            /// <summary>
            /// The sixteenth Single, making the struct 16 × 4 = 64 bytes. At 1304 + 15 × 4 = 1364
            /// it covers the offset of Addresses.AlignmentSpeedMetresPerSecond.
            /// </summary>
            private Single padding;

            /// <summary>
            /// Returns the single phrase Not enabled when Enabled is 0. Otherwise it returns six
            /// lines, and the last is added with Append so no line break ends the text.
            /// </summary>
            public override string ToString()
            {
                if (Enabled == 0)
                {
                    return "Not enabled";
                }

                // Separation, Alignment and Level appear in default float formatting, unlike the
                // wheel offsets, which always show two decimals.
                return new StringBuilder()
                    .AppendLine(string.Format("Enabled, Separation = {0}, Orientation = {1}, Alignment = {2}, Level = {3}", Separation, Orientation == 0 ? "Pitch" : "Roll", Alignment, Level))
                    .AppendLine("   Centre of gravity : Latitude = " + LateralOffsetAsString(COG_Slip_Lat) + ", Longitude = " + LongitudinalOffsetAsString(COG_Slip_Lng))
                    .AppendLine("   Front left : Latitude = " + LateralOffsetAsString(FL_Slip_Lat) + ", Longitude = " + LongitudinalOffsetAsString(FL_Slip_Lng))
                    .AppendLine("   Front right : Latitude = " + LateralOffsetAsString(FR_Slip_Lat) + ", Longitude = " + LongitudinalOffsetAsString(FR_Slip_Lng))
                    .AppendLine("   Rear left : Latitude = " + LateralOffsetAsString(RL_Slip_Lat) + ", Longitude = " + LongitudinalOffsetAsString(RL_Slip_Lng))
                    .Append("   Rear right : Latitude = " + LateralOffsetAsString(RR_Slip_Lat) + ", Longitude = " + LongitudinalOffsetAsString(RR_Slip_Lng))
                    .ToString();
            }

            /// <summary>
            /// Compares with ENUpoint_t.NotSet by exact float equality, then names the side by
            /// sign. For example, −0.5 gives Left 0.50m, 1.234 gives Right 1.23m, and 0 counts as
            /// Right.
            /// </summary>
            private string LateralOffsetAsString(float offset)
            {
                if (offset == ENUpoint_t.NotSet)
                {
                    return "Not set";
                }
                else
                {
                    return (offset < 0 ? "Left" : "Right") + " " + System.Math.Abs(offset).ToString("0.00") + "m";
                }

            }
            /// <summary>
            /// Works like LateralOffsetAsString, with Behind for negative values and Ahead for zero
            /// or positive ones, so −2.346 gives Behind 2.35m.
            /// </summary>
            private string LongitudinalOffsetAsString(float offset)
            {
                if (offset == ENUpoint_t.NotSet)
                {
                    return "Not set";
                }
                else
                {
                    return (offset < 0 ? "Behind" : "Ahead") + " " + System.Math.Abs(offset).ToString("0.00") + "m";
                }

            }
        }

        /// <summary>
        /// 'Old' Imu integration settings
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ImuIntegrationSettings_Layout_0x8001
        {
            /// <summary>
            /// Ant2Imu starts at Addresses.ImuIntegrationSetting (4144) and Ant2Wss at 4192, 48
            /// bytes later, so each LeverArmOffsets_t marshals to 24 bytes in this layout.
            /// </summary>
            public LeverArmOffsets_t Ant2Imu;
            public LeverArmOffsets_t Imu2Selpnt;
            public LeverArmOffsets_t Ant2Wss;

            /// <summary>
            /// ToString treats exactly 0 as Not enabled and any other value as Enabled.
            /// </summary>
            public Single Enabled;
            public Single Location;

            public Single RoofMount;
            public Single WheelSpeeds;
            public Single UwbRoofMount;
            public Single AbdSmoothing;
            /// <summary>
            /// ToString reads these bit flags: bit 0 set means ADAS mode on, bit 1 set turns on the
            /// third mode it reports, and bit 2 set means static initialisation off. For StatusBits
            /// = 5 (binary 101), ADAS mode reads enabled, the bit 1 mode reads not enabled, and
            /// static initialisation reads not enabled.
            /// </summary>
            public Int32 StatusBits;

            public Single Orientation1;
            public Single Orientation2;

            /// <summary>
            /// Seven Singles = 28 bytes, making the struct 72 + 36 + 28 = 136 bytes, from 4144 to
            /// 4280 = Addresses.Adas. Addresses.Uwb2Imu (4256) falls inside this padding, four
            /// bytes in.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            private Single[] padding;

            /// <summary>
            /// Location, UwbRoofMount, Orientation1 and Orientation2 are not printed. The printed
            /// flags come from Singles compared with exactly 0 and from StatusBits bits.
            /// </summary>
            public override string ToString()
            {
                string s = Enabled == 0 ? "Not enabled" : "Enabled";
                // The first AppendLine ends the enabled phrase, so the text starts with Enabled or
                // Not enabled on a line of its own.
                return new StringBuilder(s)
                    .AppendLine().AppendLine("Roof mount " + (RoofMount == 0 ? "not enabled" : "enabled"))
                    .AppendLine("Robot blend " + (AbdSmoothing == 0 ? "not enabled" : "enabled"))
                    .AppendLine("ADAS mode " + ((StatusBits & 1) == 1 ? "enabled" : "not enabled"))
                    .AppendLine("Static initialisation " + ((StatusBits & (1 << 2)) == (1 << 2) ? "not enabled" : "enabled"))
                    .AppendLine("Humanetics IMU mode " + ((StatusBits & (1 << 1)) == (1 << 1) ? "enabled" : "not enabled"))
                    .AppendLine(string.Format("IMU to antenna offset : {0}", Ant2Imu))
                    .AppendLine(string.Format("IMU to reference offset : {0}", Imu2Selpnt))
                    .AppendLine("WheelSpeeds " + (WheelSpeeds == 0 ? "not configued" : "configured"))
                    .AppendLine(string.Format("Antenna to wheel reference point : {0}", Ant2Wss))
                    .ToString();
            }
        }

        /// <summary>
        /// EEPROM layout version 0x8002
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 8192)]
        internal class EepromLayout_0x8002
        {
            #region Public members

            public byte LocationZero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] padding1;
            #region 0x4000

            private readonly UInt32 DebugBits1;
            private readonly UInt32 DebugBits2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (0x2C4 - 0x4C) / 4)]
            private readonly UInt32[] spare1;       // Leave space
            private readonly BootloadSpecialCode_t BootloadSpecialCode;
            // Leave a gap here
            public Int32 Dtls;
            public Int32 AutoDtls;
            public Int32 ReceivedDtls;
            // Leave a gap here until 1kb boundary
            public DigitalOutput_t DigitalOutput;              // 1 channel
            public Can02Data_t ImuWheelSpeed1;                 // 1 channel
            public Can02Data_t ImuWheelSpeed2;                 // 1 channel
            public LoggerSettings_t LoggerSettings;            // 1 channel
            public Int32 BrakeTriggerBlockTime;                // 1 channel
            public TelemetrySettings_t TelemetrySettings;      // 1 channel
            public Int32 Imu_WheelSpeedFromCan;                // 1 channel
            public ChannelInfo_t Imu_WheelSpeedModuleChannel1; // 1 channel
            public ChannelInfo_t Imu_WheelSpeedModuleChannel2; // 1 channel
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 89)]
            private readonly UInt32[] spare2;       // Leave space
            public CanBusSettings_t CanBusSettings;
            /// <summary>
            /// Only this field and ImuIntegrationSettings change type from the 0x8001 class, and
            /// every other field, count and padding is the same. Both layouts therefore give the
            /// same offsets as long as DantConfig_t and ImuIntegrationSettings_t keep the sizes of
            /// the structs they replace.
            /// </summary>
            public DantConfig_t DantConfig;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public CanPassThrough_t[] CanPassThrough;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
            private readonly UInt32[] spare3;          // Leave lots of space as that structure is floating at the moment
            public RobotConfig_t RobotConfig;
            // Leave a gap here until 4kb boundary

            #endregion // 0x4000

            #region 0x5000

            public Int32 SerialNumber;
            public byte UnitType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] Checksum_4096;
            private readonly byte Checksum4096Padding;

            public GnssSettings_t GnssSettings;

            /// <summary>
            /// ImuIntegrationSettings_t has a ToString that takes a layout number.
            /// ConvertEeepromData writes its Location and Uwb2Imu members.
            /// </summary>
            public ImuIntegrationSettings_t ImuIntegrationSettings;

            public ADAS_EEprom_t AdasSettings;

            public CanId_t CanId301;
            public CanId_t CanId302;
            public CanId_t CanId303;
            public CanId_t CanId304;
            public CanId_t CanId305;
            public CanId_t CanId306;
            public CanId_t CanId307;
            public CanId_t CanId308;
            public CanId_t CanId309;
            public CanId_t CanId30A;
            public CanId_t CanId30B;
            public CanId_t CanId30C;
            public CanId_t CanId30D;
            public CanId_t CanId30E;
            public CanId_t CanId30F;
            public CanId_t CanId310;
            public CanId_t CanId311;
            public CanId_t CanId312;
            public CanId_t CanId313;
            public CanId_t CanId314;
            public CanId_t CanId315;
            public CanId_t CanId316;
            public CanId_t CanId317;
            public CanId_t CanId318;
            public CanId_t CanId319;
            public CanId_t CanId31A;
            public CanId_t CanId31B;
            public CanId_t CanId31C;
            public CanId_t CanId31D;
            public CanId_t CanId31E;
            public CanId_t CanId31F;
            public CanId_t CanId320;
            public CanId_t CanId321;
            public CanId_t CanId322;
            public CanId_t CanId323;
            public CanId_t CanId324;
            public CanId_t CanId325;
            public CanId_t CanId326;
            public CanId_t CanId327;
            public CanId_t CanId328;
            public CanId_t CanId329;
            public CanId_t CanId32A;
            public CanId_t CanId32B;
            public CanId_t CanId32C;
            public CanId_t CanId32D;
            public CanId_t CanId32E;
            public CanId_t CanId32F;
            public CanId_t CanId330;
            public CanId_t CanId331;
            public CanId_t CanId332;
            public CanId_t CanId333;
            public CanId_t CanId334;
            public CanId_t CanId335;
            public CanId_t CanId336;
            public CanId_t CanId337;
            public CanId_t CanId338;
            public CanId_t CanId339;
            public CanId_t CanId33A;
            public CanId_t CanId33B;
            public CanId_t CanId33C;
            public CanId_t CanId33D;
            public CanId_t CanId33E;
            public CanId_t CanId33F;
            public CanId_t CanId340;
            public CanId_t CanId341;
            public CanId_t CanId342;
            public CanId_t CanId343;
            public CanId_t CanId344;
            public CanId_t CanId345;
            public CanId_t CanId346;
            public CanId_t CanId347;
            public CanId_t CanId348;
            public CanId_t CanId349;
            public CanId_t CanId34A;
            public CanId_t CanId34B;
            public CanId_t CanId34C;
            public CanId_t CanId34D;
            public CanId_t CanId34E;
            public CanId_t CanId34F;
            public CanId_t CanId350;
            public CanId_t CanId351;
            public CanId_t CanId352;
            public CanId_t CanId353;
            public CanId_t CanId354;
            public CanId_t CanId355;
            public CanId_t CanId356;
            public CanId_t CanId357;
            public CanId_t CanId358;
            public CanId_t CanId359;
            public CanId_t CanId35A;
            public CanId_t CanId35B;
            public CanId_t CanId35C;
            public CanId_t CanId35D;
            public CanId_t CanId35E;
            public CanId_t CanId35F;
            public CanId_t CanId360;
            public CanId_t CanId361;
            public CanId_t CanId362;
            public CanId_t CanId363;
            public CanId_t CanId364;
            public CanId_t CanId365;
            public CanId_t CanId366;
            public CanId_t CanId367;
            public CanId_t CanId368;
            public CanId_t CanId369;
            public CanId_t CanId36A;
            public CanId_t CanId36B;
            public CanId_t CanId36C;
            public CanId_t CanId36D;
            public CanId_t CanId36E;
            public CanId_t CanId36F;
            public CanId_t CanId370;
            public CanId_t CanId371;
            public CanId_t CanId372;
            public CanId_t CanId373;
            public CanId_t CanId374;
            public CanId_t CanId375;
            public CanId_t CanId376;
            public CanId_t CanId377;
            public CanId_t CanId378;

            public Int32 Adc500Hz;
            public Int32 DebugCanOutput;

            /// <summary>
            /// This is the same 20-word reserve as layout 0x8001. The 0x8003 layout shortens it to
            /// 16 words to make room for CanId600 to CanId603.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            private readonly UInt32[] spare4;
            /// <summary>
            /// Still at 0x1FF8, as in every layout, which lets ConvertEeepromData read the version
            /// from a 0x8002 image through the 0x8003 class.
            /// </summary>
            public readonly UInt16 EepromLayout;
            private readonly UInt16 MainAppSpecialCode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] ChecksumPadding;
            private readonly UInt16 Checksum;
            #endregion

            #region Public methods
            /// <summary>
            /// Returns all the public members of VBox3 as a string
            /// </summary>
            /// <returns>All the public members of VBox3 as a string</returns>
            public override string ToString()
            {
                return Helper.GetObjectAsString(this);
            }

            #endregion
            #endregion
        }
        #region Public methods
        /// <summary>
        /// EEPROM helpers
        /// </summary>
        public class Helper
        {
            /// <summary>
            /// Walks the public fields of o in the order GetFields returns them, so private spare,
            /// padding, checksum and special code fields are left out. It writes one entry per
            /// field followed by a blank line. currentLayout decides which attribute-tagged fields
            /// appear and is handed on to ImuIntegrationSettings_t.ToString.
            /// </summary>
            internal static string GetEepromDataAsString(object o, uint currentLayout)
            {
                StringBuilder sb = new StringBuilder();

                bool ignoreField = false;

                foreach (FieldInfo fieldInfo in o.GetType().GetFields())
                {
                    // Reset for each field, so a skip decided for one field does not carry over to
                    // the next.
                    ignoreField = false;

                    // Looks only at attributes declared on the field itself. If several
                    // EepromPropertyAttribute instances were present, the last one checked would
                    // decide.
                    foreach (object customAttribute in fieldInfo.GetCustomAttributes(false))
                    {
                        if (customAttribute is EepromPropertyAttribute)
                        {
                            // Skips fields added after the object's layout. For a 0x8002 image,
                            // CanId600 to CanId603, tagged 0x8003, are left out, while for 0x8003
                            // they print. Fields without the attribute always print.
                            ignoreField = currentLayout < ((EepromPropertyAttribute)customAttribute).LayoutVersionAdded;
                        }
                    }

                    if (ignoreField)
                        continue;

                    switch (fieldInfo.Name)
                    {
                        case "EepromVersionString":
                        case "EepromVersionDate":
                        case "EepromVersionTime":
                            // The cast requires sbyte[] fields, and the field name alone selects
                            // this branch.
                            sbyte[] input = (sbyte[])fieldInfo.GetValue(o);
                            byte[] data = new byte[input.Length];

                            // Copies until the first zero byte, which is itself copied before the
                            // loop ends, and bytes after it stay 0 because new arrays are
                            // zero-filled. For 25 stored bytes ABC, zero, then anything, data
                            // becomes ABC and 22 zero bytes, and GetString keeps those as NUL
                            // characters in the result.
                            for (int i = 0; i < input.Length; i++)
                            {
                                data[i] = (byte)input[i];

                                if (data[i] == 0)
                                {
                                    break;
                                }
                            }

                            // ASCIIEncoding maps bytes above 0x7F, which come from negative sbyte
                            // values, to a question mark.
                            sb.AppendLine(fieldInfo.Name + " : " + new ASCIIEncoding().GetString(data) + System.Environment.NewLine);
                            break;
                        case "CanPassThrough":
                            // Printed as a CanPassThrough heading, then one line per array entry
                            // indented by SEPARATOR, then a blank line. Every entry is listed
                            // whatever its content.
                            CanPassThrough_t[] canPassThroughChannels = (CanPassThrough_t[])fieldInfo.GetValue(o);
                            sb.AppendLine("CAN pass through");
                            foreach (CanPassThrough_t canPassThroughChannel in canPassThroughChannels)
                            {
                                sb.AppendLine(string.Format("{0}{1}", SEPARATOR, canPassThroughChannel));
                            }

                            sb.AppendLine();
                            break;
                        case "ImuIntegrationSettings":
                            // Unboxes to ImuIntegrationSettings_t, so this branch fits only a
                            // field of that type, as EepromDefinition's is. It passes
                            // currentLayout to that type's ToString overload.
                            ImuIntegrationSettings_t x = (ImuIntegrationSettings_t)fieldInfo.GetValue(o);
                            sb.AppendLine(fieldInfo.Name + " : " + x.ToString(currentLayout) + System.Environment.NewLine);
                            break;
                        default:
                            // Every other field uses the value's own ToString. A null value, such
                            // as an array left unset, would throw here, and other arrays print
                            // only their type name.
                            sb.AppendLine(fieldInfo.Name + " : " + fieldInfo.GetValue(o).ToString() + System.Environment.NewLine);
                            break;
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// Called by the ToString overrides that use the nested Helper. Only an
            /// EepromDefinition is formatted, with its stored EepromLayout as the layout, and any
            /// other object yields the fixed message.
            /// </summary>
            internal static string GetObjectAsString(object o)
            {
                // A plain type test, so a subclass of EepromDefinition is also accepted.
                if (o is EepromDefinition)
                {
                    return GetEepromDataAsString(o, (ushort)((EepromDefinition)o).EepromLayout);
                }
                else
                {
                    return "Object is not of type EepromDefinition";
                }
            }

            /// <summary>
            /// Returns true and replaces data when the stored layout already equals
            /// formatToConvertTo, or when the pair is 0x8003 to 0x8002, 0x8003 to 0x8001, 0x8002 to
            /// 0x8003 or 0x8001 to 0x8003. Any other pair, including 0x8001 to or from 0x8002 and
            /// unknown layouts, returns false and leaves data as passed.
            /// </summary>
            public static bool ConvertEeepromData(ushort formatToConvertTo, ref byte[] data)
            {
                bool dataConverted = false;

                // The buffer is always read with the 0x8003 class. Every 8192-byte layout keeps
                // EepromLayout at 0x1FF8, so the stored version number is found in the same place
                // whichever layout wrote the bytes.
                EepromDefinition eepromDefinition = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));

                // Already in the target layout: nothing is patched, but the buffer is still
                // rebuilt from the parsed object below.
                if ((ushort)eepromDefinition.EepromLayout == formatToConvertTo)
                {
                    dataConverted = true;
                }
                else
                {
                    // Set before the layout switch so every patching path carries it. On an
                    // unsupported pair dataConverted stays false and the change is never written
                    // back.
                    eepromDefinition.ImuIntegrationSettings.Location = 1;
                    // The stored layout selects the outer case and the target the inner one. A
                    // source or target with no case here leaves dataConverted false.
                    switch ((ushort)eepromDefinition.EepromLayout)
                    {
                        case 0x8003:
                            switch (formatToConvertTo)
                            {
                                case 0x8002:
                                    dataConverted = true;
                                    // Going from 0x8003 to 0x8002 writes Id 0xFFFF_FFFF, with
                                    // Enabled, Extended and Rtr cleared, into the four CanId60x
                                    // fields, whose bytes the older layouts treat as the first
                                    // words of spare4.
                                    MakeblankCanId(ref eepromDefinition.CanId600, 0xFFFF_FFFF);
                                    MakeblankCanId(ref eepromDefinition.CanId601, 0xFFFF_FFFF);
                                    MakeblankCanId(ref eepromDefinition.CanId602, 0xFFFF_FFFF);
                                    MakeblankCanId(ref eepromDefinition.CanId603, 0xFFFF_FFFF);

                                    break;

                                case 0x8001:
                                    dataConverted = true;
                                    // This uses the same CAN identifier blanking as the 0x8002
                                    // target. This target also fills Uwb2Imu, which the 0x8001
                                    // layout keeps inside ImuIntegrationSettings padding.
                                    MakeblankCanId(ref eepromDefinition.CanId600, 0xFFFF_FFFF);
                                    MakeblankCanId(ref eepromDefinition.CanId601, 0xFFFF_FFFF);
                                    MakeblankCanId(ref eepromDefinition.CanId602, 0xFFFF_FFFF);
                                    MakeblankCanId(ref eepromDefinition.CanId603, 0xFFFF_FFFF);
                                    // Using 0xFFFFFFFF to indicate that the value has not been set from layout 0x8001 to 0x8002
                                    byte[] tempUwb2Imu = StructureFunctions.StructureToByteArray(eepromDefinition.ImuIntegrationSettings.Uwb2Imu);
                                    // Sets every byte of the serialized lever arm to 0xFF, however
                                    // many bytes LeverArmOffsets_t has. It then builds a
                                    // LeverArmOffsets_t from those bytes and assigns it to
                                    // Uwb2Imu.
                                    for (int i = 0; i < tempUwb2Imu.Length; i++)
                                        tempUwb2Imu[i] = 0xFF;
                                    eepromDefinition.ImuIntegrationSettings.Uwb2Imu = (LeverArmOffsets_t)StructureFunctions.Create(tempUwb2Imu, typeof(LeverArmOffsets_t));

                                    break;
                            }

                            break;

                        case 0x8002:
                            switch (formatToConvertTo)
                            {
                                case 0x8003:
                                    dataConverted = true;
                                    // Going from 0x8002 gives the four new identifiers Id
                                    // 0b110_0000_0000 (0x600) with all flags off, instead of the
                                    // 0xFFFF_FFFF written when going to an older layout. Uwb2Imu
                                    // is left as the 0x8002 bytes hold it.
                                    MakeblankCanId(ref eepromDefinition.CanId600, 0b110_0000_0000);
                                    MakeblankCanId(ref eepromDefinition.CanId601, 0b110_0000_0000);
                                    MakeblankCanId(ref eepromDefinition.CanId602, 0b110_0000_0000);
                                    MakeblankCanId(ref eepromDefinition.CanId603, 0b110_0000_0000);

                                    break;
                            }

                            break;

                        case 0x8001:
                            switch (formatToConvertTo)
                            {
                                case 0x8003:
                                    // This uses the same identifier setup as from 0x8002, plus a
                                    // zeroed Uwb2Imu. In 0x8001 data those bytes are padding, and
                                    // 0, 0, 0 is also the value of ExternalVipsUwb2Imu.
                                    dataConverted = true;
                                    MakeblankCanId(ref eepromDefinition.CanId600, 0b110_0000_0000);
                                    MakeblankCanId(ref eepromDefinition.CanId601, 0b110_0000_0000);
                                    MakeblankCanId(ref eepromDefinition.CanId602, 0b110_0000_0000);
                                    MakeblankCanId(ref eepromDefinition.CanId603, 0b110_0000_0000);
                                    eepromDefinition.ImuIntegrationSettings.Uwb2Imu.X = 0;
                                    eepromDefinition.ImuIntegrationSettings.Uwb2Imu.Y = 0;
                                    eepromDefinition.ImuIntegrationSettings.Uwb2Imu.Z = 0;

                                    break;
                            }

                            break;
                    }
                }
                // Only a successful or no-op conversion replaces the caller's array. The new array
                // comes from serializing the patched object, so data may refer to a different
                // array afterwards.
                if (dataConverted == true)
                {
                    data = StructureFunctions.StructureToByteArray(eepromDefinition);
                }

                return dataConverted;
            }

            public static bool ConvertExtraEepromData(ushort formatToConvertTo, ref byte[] data)
            {
                bool dataConverted = false;

                return dataConverted;
            }
            #endregion
            #region Private methods

            /// <summary>
            /// Disables the identifier, clears its extended and RTR flags, then stores the given
            /// value whole as Id. The field is passed by ref, so the change lands inside
            /// eepromDefinition itself.
            /// </summary>
            internal static void MakeblankCanId(ref CanId_t can, uint identifierIncludingMasks)
            {
                can.Enabled = false;
                can.Extended = false;
                can.Rtr = false;
                can.Id = identifierIncludingMasks;
            }

            #endregion
        }
        /// <summary>
        /// EEPROM layout version 0x8003
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 8192)]
        public class EepromDefinition
        {
            #region Public members

            #region Position 0

            /// <summary>
            /// Offset 0 of the 0x8003 image. Through DebugCanOutput this class has the same fields,
            /// types and counts as the 0x8002 class, so both layouts share every offset up to 8104.
            /// </summary>
            public byte LocationZero;
            /// <summary>
            /// GetEepromDataAsString prints this as ASCII text up to the first zero byte. Together
            /// with the other two arrays it forms the 65-byte fixed region from offset 1.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] padding1;

            #endregion

            #region 0x4000

            /// <summary>
            /// Private like every spare and padding field, so the reflection-based printer skips
            /// both debug words.
            /// </summary>
            private readonly UInt32 DebugBits1;
            private readonly UInt32 DebugBits2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (0x2C4 - 0x4C) / 4)]
            private readonly UInt32[] spare1;            // Leave space
            private readonly BootloadSpecialCode_t BootloadSpecialCode;
            // Leave a gap here
            public Int32 Dtls;
            public Int32 AutoDtls;
            public Int32 ReceivedDtls;
            // Leave a gap here until 1kb boundary
            public DigitalOutput_t DigitalOutput;              // 1 channel
            /// <summary>
            /// Same offsets as in the older classes: ImuWheelSpeed1 at 800 and ImuWheelSpeed2 at
            /// 816.
            /// </summary>
            public Can02Data_t ImuWheelSpeed1;                 // 1 channel
            public Can02Data_t ImuWheelSpeed2;                 // 1 channel
            public LoggerSettings_t LoggerSettings;            // 1 channel
            public Int32 BrakeTriggerBlockTime;                // 1 channel
            public TelemetrySettings_t TelemetrySettings;      // 1 channel
            public Int32 Imu_WheelSpeedFromCan;                // 1 channel
            public ChannelInfo_t Imu_WheelSpeedModuleChannel1; // 1 channel
            public ChannelInfo_t Imu_WheelSpeedModuleChannel2; // 1 channel
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 89)]
            private readonly UInt32[] spare2;                     // Leave space
            public CanBusSettings_t CanBusSettings;
            public DantConfig_t DantConfig;                      // 0x8001 - DantConfig0x8001_t, 0x8002 - DantConfig_t
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public CanPassThrough_t[] CanPassThrough;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640)]
            private readonly UInt32[] spare3;          // Leave lots of space as that structure is floating at the moment
            public RobotConfig_t RobotConfig;
            // Leave a gap here until 4kb boundary


            #endregion

            #region 0x5000
            public Int32 SerialNumber;
            public byte UnitType;
            /// <summary>
            /// Private, so GetEepromDataAsString never prints it. FixedLocations still lists its
            /// two bytes at 0x1005.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] Checksum_4096;
            private readonly byte Checksum4096Padding;

            public GnssSettings_t GnssSettings;

            /// <summary>
            /// ConvertEeepromData edits this member: Location is set to 1 on every layout change,
            /// and Uwb2Imu is blanked or zeroed depending on direction. Printing passes the layout
            /// to its ToString.
            /// </summary>
            public ImuIntegrationSettings_t ImuIntegrationSettings;

            /// <summary>
            /// Starts at Addresses.Adas (4280), 136 bytes after ImuIntegrationSettings, and runs up
            /// to CanId301 at 7616.
            /// </summary>
            public ADAS_EEprom_t AdasSettings;

            /// <summary>
            /// CanId301 to CanId378 are 120 separate fields starting at Addresses.CanId301 (7616).
            /// GetEepromDataAsString prints each on its own line through CanId_t's ToString.
            /// </summary>
            public CanId_t CanId301;
            public CanId_t CanId302;
            public CanId_t CanId303;
            public CanId_t CanId304;
            public CanId_t CanId305;
            public CanId_t CanId306;
            public CanId_t CanId307;
            public CanId_t CanId308;
            public CanId_t CanId309;
            public CanId_t CanId30A;
            public CanId_t CanId30B;
            public CanId_t CanId30C;
            public CanId_t CanId30D;
            public CanId_t CanId30E;
            public CanId_t CanId30F;
            public CanId_t CanId310;
            public CanId_t CanId311;
            public CanId_t CanId312;
            public CanId_t CanId313;
            public CanId_t CanId314;
            public CanId_t CanId315;
            public CanId_t CanId316;
            public CanId_t CanId317;
            public CanId_t CanId318;
            public CanId_t CanId319;
            public CanId_t CanId31A;
            public CanId_t CanId31B;
            public CanId_t CanId31C;
            public CanId_t CanId31D;
            public CanId_t CanId31E;
            public CanId_t CanId31F;
            public CanId_t CanId320;
            public CanId_t CanId321;
            public CanId_t CanId322;
            public CanId_t CanId323;
            public CanId_t CanId324;
            public CanId_t CanId325;
            public CanId_t CanId326;
            public CanId_t CanId327;
            public CanId_t CanId328;
            public CanId_t CanId329;
            public CanId_t CanId32A;
            public CanId_t CanId32B;
            public CanId_t CanId32C;
            public CanId_t CanId32D;
            public CanId_t CanId32E;
            public CanId_t CanId32F;
            public CanId_t CanId330;
            public CanId_t CanId331;
            public CanId_t CanId332;
            public CanId_t CanId333;
            public CanId_t CanId334;
            public CanId_t CanId335;
            public CanId_t CanId336;
            public CanId_t CanId337;
            public CanId_t CanId338;
            public CanId_t CanId339;
            public CanId_t CanId33A;
            public CanId_t CanId33B;
            public CanId_t CanId33C;
            public CanId_t CanId33D;
            public CanId_t CanId33E;
            public CanId_t CanId33F;
            public CanId_t CanId340;
            public CanId_t CanId341;
            public CanId_t CanId342;
            public CanId_t CanId343;
            public CanId_t CanId344;
            public CanId_t CanId345;
            public CanId_t CanId346;
            public CanId_t CanId347;
            public CanId_t CanId348;
            public CanId_t CanId349;
            public CanId_t CanId34A;
            public CanId_t CanId34B;
            public CanId_t CanId34C;
            public CanId_t CanId34D;
            public CanId_t CanId34E;
            public CanId_t CanId34F;
            public CanId_t CanId350;
            public CanId_t CanId351;
            public CanId_t CanId352;
            public CanId_t CanId353;
            public CanId_t CanId354;
            public CanId_t CanId355;
            public CanId_t CanId356;
            public CanId_t CanId357;
            public CanId_t CanId358;
            public CanId_t CanId359;
            public CanId_t CanId35A;
            public CanId_t CanId35B;
            public CanId_t CanId35C;
            public CanId_t CanId35D;
            public CanId_t CanId35E;
            public CanId_t CanId35F;
            public CanId_t CanId360;
            public CanId_t CanId361;
            public CanId_t CanId362;
            public CanId_t CanId363;
            public CanId_t CanId364;
            public CanId_t CanId365;
            public CanId_t CanId366;
            public CanId_t CanId367;
            public CanId_t CanId368;
            public CanId_t CanId369;
            public CanId_t CanId36A;
            public CanId_t CanId36B;
            public CanId_t CanId36C;
            public CanId_t CanId36D;
            public CanId_t CanId36E;
            public CanId_t CanId36F;
            public CanId_t CanId370;
            public CanId_t CanId371;
            public CanId_t CanId372;
            public CanId_t CanId373;
            public CanId_t CanId374;
            public CanId_t CanId375;
            public CanId_t CanId376;
            public CanId_t CanId377;
            public CanId_t CanId378;

            /// <summary>
            /// These are the last fields shared with the older layouts, at 8096 and 8100 when each
            /// CanId_t is 4 bytes. The 0x8003 additions start right after them at 8104.
            /// </summary>
            public Int32 Adc500Hz;
            public Int32 DebugCanOutput;

            /// <summary>
            /// New in layout 0x8003. The attribute hides CanId600 to CanId603 when an image with a
            /// lower layout number is printed, and conversion sets them for each direction.
            /// </summary>
            [EepromProperty(0x8003)]
            public CanId_t CanId600;

            [EepromProperty(0x8003)]
            public CanId_t CanId601;

            [EepromProperty(0x8003)]
            public CanId_t CanId602;

            [EepromProperty(0x8003)]
            public CanId_t CanId603;

            /// <summary>
            /// 16 words, four fewer than the older layouts. With CanId_t at 4 bytes, 8104 + 16 + 64
            /// = 8184 keeps EepromLayout at 0x1FF8.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private readonly UInt32[] spare4;
            /// <summary>
            /// GetObjectAsString uses this to choose which tagged fields print, and
            /// ConvertEeepromData uses it to choose a conversion path. Being readonly, it cannot be
            /// assigned from C# after construction, so its value comes from the bytes the object is
            /// built from.
            /// </summary>
            public readonly UInt16 EepromLayout;
            private readonly UInt16 MainAppSpecialCode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] ChecksumPadding;
            /// <summary>
            /// The final two bytes, at 0x1FFE, ending the 8192-byte image.
            /// </summary>
            private readonly UInt16 Checksum;

            #endregion

            #region Public methods
            /// <summary>
            /// Returns all the public members of VBox3 as a string
            /// </summary>
            /// <returns>All the public members of VBox3 as a string</returns>
            public override string ToString()
            {
                // Prints this image with its own stored layout, so a buffer still marked 0x8002
                // omits CanId600 to CanId603 even though this class has them.
                return Helper.GetObjectAsString(this);
            }
            #endregion
        }
        #endregion
    }
}
