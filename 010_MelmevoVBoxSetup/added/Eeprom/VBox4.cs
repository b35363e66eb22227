// The VBOX 4 EEPROM layout: its definition is not in the sources. The set-up module (091) reads and
// writes the fields of the VBOX 3i v3 image and its own (Ethernet, CAN FD), so the image is written
// as the v3's 8192 bytes at the same places, the VBOX 4's own blocks in the v3's spare words.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    public partial class VBox4
    {
        /// <summary>
        /// Addresses of the unit's fixed bytes in EEPROM. The VBOX 4 image follows the VBOX 3i v3
        /// image (VBox3iv3.EepromDefinition, 8192 bytes), so the places are the same.
        /// </summary>
        public struct Addresses
        {
            /// <summary>Address of the Ethernet settings block (its mode at 656, as the module reads it).</summary>
            public const int EthernetSettings = 640;

            internal const int EepromVersion = 0x0001;
            internal const int BootloadSpecialCode = 0x2C4;
            internal const int SerialNumber = 0x1000;
            internal const int UnitType = 0x1004;
            internal const int Checksum_4096 = 0x1005;
            internal const int EepromLayout = 0x1FF8;
            internal const int MainAppSpecialCode = 0x1FFA;
            internal const int Checksum = 0x1FFE;
        }

        /// <summary>
        /// The current VBOX 4 layout (the module converts settings files to 32773, 0x8005).
        /// </summary>
        public const ushort EepromLayoutId = 0x8005;

        /// <summary>
        /// The first layout that holds the external VIPS UWB to IMU offset (chosen: the current one).
        /// </summary>
        public const ushort ExternalVipsUwb2ImuEepromLayout = 0x8005;

        /// <summary>Internal UWB-IMU (as the VBOX 3i v3's).</summary>
        public static readonly LeverArmOffsets_t InternalVipsUwb2Imu = new LeverArmOffsets_t { X = 0, Y = 0.009, Z = 0.049 };

        /// <summary>External UWB-IMU (as the VBOX 3i v3's).</summary>
        public static readonly LeverArmOffsets_t ExternalVipsUwb2Imu = new LeverArmOffsets_t { X = 0, Y = 0, Z = 0 };

        /// <summary>
        /// Layouts the module compares the image's layout with.
        /// </summary>
        public static class EepromLayout
        {
            /// <summary>
            /// The layout of firmware 9.0, from which the dual antenna alignment speed is held
            /// (chosen: the layout before the current one).
            /// </summary>
            public const ushort V9_0 = 0x8004;
        }

        /// <summary>
        /// Memory locations that belong to the unit and are kept in any EEPROM image written to it
        /// (as the VBOX 3i v3's, at the same places).
        /// </summary>
        public static readonly List<FixedLocation> FixedLocations = new List<FixedLocation>
        {
            new FixedLocation(Addresses.EepromVersion, 0x41), // Including HpsDataMode
            new FixedLocation(Addresses.BootloadSpecialCode, Marshal.SizeOf(typeof(BootloadSpecialCode_t))),
            new FixedLocation(Addresses.SerialNumber, Marshal.SizeOf(typeof(System.Int32))),
            new FixedLocation(Addresses.UnitType, Marshal.SizeOf(typeof(byte))),
            new FixedLocation(Addresses.Checksum_4096, 2),
            new FixedLocation(Addresses.EepromLayout, Marshal.SizeOf(typeof(System.UInt16))),
            new FixedLocation(Addresses.MainAppSpecialCode, Marshal.SizeOf(typeof(System.UInt16))),
            new FixedLocation(Addresses.Checksum, Marshal.SizeOf(typeof(System.UInt16)))
        };

        /// <summary>
        /// The VBOX 4 EEPROM image: the VBOX 3i v3 layout 0x8003 with the Ethernet settings at 640
        /// (in the v3's first spare words), the CAN FD bus settings and then its own CAN bus
        /// settings at the start of the space the v3 leaves after its CAN pass-through settings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 8192)]
        public class EepromDefinition
        {
            public byte LocationZero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] padding1;

            private readonly System.UInt32 DebugBits1;
            private readonly System.UInt32 DebugBits2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (Addresses.EthernetSettings - 0x4C) / 4)]
            private readonly System.UInt32[] spare1;
            public EthernetSettings_t EthernetSettings;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (0x2C4 - Addresses.EthernetSettings - 20) / 4)]
            private readonly System.UInt32[] spare1b;
            private readonly BootloadSpecialCode_t BootloadSpecialCode;
            public System.Int32 Dtls;
            public System.Int32 AutoDtls;
            public System.Int32 ReceivedDtls;
            public DigitalOutput_t DigitalOutput;
            public Can02Data_t ImuWheelSpeed1;
            public Can02Data_t ImuWheelSpeed2;
            public LoggerSettings_t LoggerSettings;
            public System.Int32 BrakeTriggerBlockTime;
            public TelemetrySettings_t TelemetrySettings;
            public System.Int32 Imu_WheelSpeedFromCan;
            public ChannelInfo_t Imu_WheelSpeedModuleChannel1;
            public ChannelInfo_t Imu_WheelSpeedModuleChannel2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 89)]
            private readonly System.UInt32[] spare2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            private readonly byte[] spareCanBusSettings;
            public DantConfig_t DantConfig;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public CanPassThrough_t[] CanPassThrough;
            public CanFdSettings_t CanFdSettings;
            public DualCanBusSettings_t CanBusSettings;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 640 - 22 - 8)]
            private readonly System.UInt32[] spare3;
            public RobotConfig_t RobotConfig;

            public ByteSwapped.Int32 SerialNumber;
            public byte UnitType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] Checksum_4096;
            private readonly byte Checksum4096Padding;

            public GnssSettings_t GnssSettings;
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

            public System.Int32 Adc500Hz;
            public System.Int32 DebugCanOutput;
            public CanId_t CanId600;
            public CanId_t CanId601;
            public CanId_t CanId602;
            public CanId_t CanId603;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private readonly System.UInt32[] spare4;
            public System.UInt16 EepromLayout;
            private readonly System.UInt16 MainAppSpecialCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private readonly byte[] ChecksumPadding;
            private readonly System.UInt16 Checksum;

            public override string ToString() => Helper.GetObjectAsString(this);
        }

        /// <summary>
        /// The VBOX 4's CAN bus settings (32 bytes at 1520, after the CAN FD settings; the v3's
        /// place 1280-1303 is spare in the VBOX 4 image): the fields of the v3's
        /// <see cref="Eeprom.CanBusSettings_t"/> in its order and sizes (bytes 0-20), then those of
        /// the second CAN bus and the second VCI, which its 24 bytes have no room for: the second
        /// CAN bus's settings byte (21) and timing (22), the second VCI's timing (24).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DualCanBusSettings_t
        {
            public Eeprom.CanBusSettings_t.Vci_t Vci1BaudRate;
            public byte OldTerminationFormat;
            private byte reserved3;
            public ByteSwapped.Int32 Orientation;
            public ByteSwapped.Int32 StablilisedOutput;
            public ByteSwapped.Single UpdateRateHz;
            public Eeprom.CanBusSettings_t.Vci_t Can1BaudRate;
            public Eeprom.CanBusSettings_t.CanHubPortSettings_t Can1Settings;
            public Eeprom.CanBusSettings_t.CanHubPortSettings_t Vci1Settings;
            public Eeprom.CanBusSettings_t.CanHubPortSettings_t Vci2Settings;
            public Eeprom.CanBusSettings_t.CanHubPortSettings_t Can2Settings;
            public Eeprom.CanBusSettings_t.Vci_t Can2BaudRate;
            public Eeprom.CanBusSettings_t.Vci_t Vci2BaudRate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            private byte[] reserved;

            public override string ToString() => string.Empty;
        }

        /// <summary>
        /// The names of the two CAN FD buses (32 ASCII bytes each).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CanFdSettings_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private byte[] canFd1BusName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private byte[] canFd2BusName;

            public string CanFd1BusName
            {
                get => Melmevo.Core.StructureFunctions.ByteArrayToString(canFd1BusName);
                set => canFd1BusName = Melmevo.Core.StructureFunctions.StringToByteArray(value, 32, true);
            }

            public string CanFd2BusName
            {
                get => Melmevo.Core.StructureFunctions.ByteArrayToString(canFd2BusName);
                set => canFd2BusName = Melmevo.Core.StructureFunctions.StringToByteArray(value, 32, true);
            }

            /// <summary>Each bus's enable, logging and termination flags.</summary>
            public CanFdBusSettingsMode_t CanFd1Settings;
            public CanFdBusSettingsMode_t CanFd2Settings;

            /// <summary>Each bus's arbitration and data rates in kbit/s (the set-up core's DefaultBaudRate values).</summary>
            public int CanFd1BaudRate;
            public int CanFd1DataRate;
            public int CanFd2BaudRate;
            public int CanFd2DataRate;

            /// <summary>
            /// A CAN FD bus's flags, one bit each in a 32-bit word (bit 0 enabled, bit 1 logging, bit 2
            /// termination; chosen, as the sources give no places).
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct CanFdBusSettingsMode_t
            {
                private uint flags;

                public bool IsEnabled { get => Get(0); set => Set(0, value); }

                public bool IsLoggingEnabled { get => Get(1); set => Set(1, value); }

                public bool IsTerminationEnabled { get => Get(2); set => Set(2, value); }

                private bool Get(int bit) => (flags & (1u << bit)) != 0;

                private void Set(int bit, bool value) => flags = value ? flags | (1u << bit) : flags & ~(1u << bit);
            }
        }

        /// <summary>
        /// Text of a VBOX 4 settings record, as for the other layouts.
        /// </summary>
        public class Helper
        {
            public static string GetObjectAsString(object o) => Melmevo.VBox.Setup.Helper.GetObjectAsString(o);

            /// <summary>
            /// Brings an image to the layout given: true when it is in that layout already (no older
            /// VBOX 4 layout is known to convert from), false otherwise.
            /// </summary>
            public static bool ConvertEeepromData(ushort formatToConvertTo, ref byte[] data)
            {
                var eepromDefinition = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
                return eepromDefinition.EepromLayout == formatToConvertTo;
            }
        }
    }
}

// The namespace of the firmware's structure headers that the layouts import.
namespace VBox4
{
}
