/*
 * Holds a device's EEPROM image as one packed structure. The constructor passes a raw byte array
 * to StructureFunctions.Create and keeps the result, typed as EepromDefinition, in the public
 * eeprom field. The nested structs fix the order and width of every field through sequential,
 * one-byte-packed layouts and MarshalAs sizes, so each field's byte offset is the running total of
 * the sizes before it. The enums name single-byte values stored in that image, and the smaller
 * structs are embedded inside EepromDefinition as single members or fixed-count arrays.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using Melmevo.Core;
    using Melmevo.Comms.Serial;
    using System.IO.Ports;
    using System.Runtime.InteropServices;

    public class Model
    {
        /// <summary>
        /// This is a field, not a property, so callers can change members in place, as in
        /// model.eeprom.Contrast = 5. Copying it into a local gives a separate struct whose scalar
        /// changes do not reach the model, but its array fields still refer to the same arrays.
        /// </summary>
        public EepromDefinition eeprom;

        /// <summary>
        /// The cast expects StructureFunctions.Create to return a boxed EepromDefinition. If it
        /// returns null or another type, the unboxing throws and no Model is built. The constructor
        /// does no length or checksum test of its own on data.
        /// </summary>
        public Model(byte[] data)
        {
            eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// Stored as one byte in EepromDefinition.Units. A stored byte other than 0, 1 or 2 still
        /// converts to a VelocityUnits value with no named member, so a switch over it needs a
        /// default case.
        /// </summary>
        public enum VelocityUnits
        {
            KilometresPerHour = 0,
            MilesPerHour = 1,
            Knots = 2
        }
        /// <summary>
        /// Held in EepromDefinition.ApplicationMode as a single byte. The named values run without
        /// gaps from 0 to 23, and a stored byte above 23 becomes an unnamed value.
        /// </summary>
        public enum ApplicationStatus
        {
            SplashScreenStart = 0,
            SplashScreen1 = 1,
            SplashScreen2 = 2,
            SplashScreenEnd = 3,
            Module = 4,
            VboxStart = 5,
            MmcPerformance = 6,
            VboxPitch = 7,
            Vbox = 8,
            VboxRoll = 9,
            RemoteCalculateOffset = 10,
            MmcDebug = 11,
            MenuReset = 12,
            MenuResetPart2 = 13,
            MenuResetPart3 = 14,
            Menu = 15,
            MenuSetRange = 16,
            GpsCommandOK = 17,
            ParsedDataGpsCommandError = 18,
            ParsedDataColdStart = 19,
            UsbMs = 20,
            ParsedDataSwapUsb = 21,
            ParsedDataTestMode = 22,
            ParsedDataSplashScreen3 = 23,
        }

        /// <summary>
        /// Read from the single-byte EepromDefinition.PhantomUnitType field, where only 0 and 1
        /// have names.
        /// </summary>
        public enum PhantomUnitType
        {
            Automotive = 0,
            Marine = 1,
        }

        /// <summary>
        /// Scale sits at offset 0 and Offset at offset 4, which fills the declared 8 bytes exactly.
        /// The sixteen-entry CanChannelSetup array therefore takes 128 bytes of the image.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
        public struct CanChannelSetupDefinition
        {
            [MarshalAs(UnmanagedType.R4)]
            public float Scale;
            [MarshalAs(UnmanagedType.R4)]
            public float Offset;

        }

        /// <summary>
        /// Pack = 1 leaves the two-byte fields unaligned: Mode is at 0, Baud at 1, TxCount at 3,
        /// Timer at 4, LogRate at 6, ConvertSlot at 7 and ExtendedIdentifiers at 8, which totals
        /// the declared 9 bytes. Adding or widening a field changes this size and moves every
        /// EepromDefinition field after CanSettingsVBox.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9)]
        public struct VboxSxSlCanSettingsDefinition
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte Mode;

            [MarshalAs(UnmanagedType.U2)]
            public ushort Baud;

            [MarshalAs(UnmanagedType.U1)]
            public byte TxCount;

            [MarshalAs(UnmanagedType.U2)]
            public ushort Timer;

            [MarshalAs(UnmanagedType.U1)]
            public byte LogRate;

            [MarshalAs(UnmanagedType.U1)]
            public byte ConvertSlot;
     
            [MarshalAs(UnmanagedType.U1)]
            public byte ExtendedIdentifiers;

        }

        /// <summary>
        /// If the nested types take the sizes in their SizeConst values, the fields add up to
        /// 4+1+1+1+1+8+9+8+1+2 = 36 bytes, matching Size. The same layout backs PhantomUnitMarine
        /// and PhantomUnit at eight entries (288 bytes) each, and publicVci at sixteen entries (576
        /// bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 36)]
        public struct PhantomUnitDefinition
        {
            [MarshalAs(UnmanagedType.I4)]
            public int RequestIdentifier;

            [MarshalAs(UnmanagedType.U1)]
            public byte RequestPositionStart;

            [MarshalAs(UnmanagedType.U1)]
            public byte RequestLength;

            [MarshalAs(UnmanagedType.U1)]
            public byte RequestDirection;

            [MarshalAs(UnmanagedType.U1)]
            public byte DataLengthCode;

            /// <summary>
            /// Starts at byte 8, after the four-byte identifier and the four one-byte request
            /// fields. Name follows at 16, Units at 25, DataType at 33 and Status at 34.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct, SizeConst = 8)]
            public ChannelScaleOffsetDefinition ScaleOffset;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 9)]
            public StringNineBytes Name;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 8)]
            public StringEightBytes Units;

            [MarshalAs(UnmanagedType.U1)]
            public byte DataType;

            [MarshalAs(UnmanagedType.I2)]
            public short Status; 
        }

        /// <summary>
        /// No Size is given, so the total length is the sum of all fields in order, with no
        /// padding. Checksum therefore fills the last two bytes of the marshalled block, and every
        /// later position shifts if any earlier field changes width or element count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EepromDefinition
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte LocationZero;

            /// <summary>
            /// LocationZero takes byte 0, so this array spans offsets 1 to 25, EepromVersionDate
            /// spans 26 to 45, EepromVersionTime spans 46 to 65, and LogChannels1 starts at 66.
            /// These are raw signed bytes, and any conversion to text is left to callers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 LogChannels1;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 LogChannels2a;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 TelemetryChannels1;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 TelemetryChannels2a;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 DebugBits;

            [MarshalAs(UnmanagedType.U1)]
            public byte CompatibilityMode;

            /// <summary>
            /// With no packing gaps, CompatibilityMode sits at 84, so this field starts on the odd
            /// offset 85 and GpsMinimumTime starts at 87.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 GpsMinimumSpeed;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 GpsMinimumTime;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 CanOutputIdentifier1;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 CanOutputIdentifier2;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 CanOutputIdentifier3;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 CanOutputIdentifier4;

            [MarshalAs(UnmanagedType.U1)]
            public byte CanBtr0;

            [MarshalAs(UnmanagedType.U1)]
            public byte CanBtr1;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 FrequencyConstant1;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 FrequencyConstant2;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 FrequencyMinSpeed;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 FrequencyMaxSpeed;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 AnalogueConstant1;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 AnalogueConstant2;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AnalogueMinSpeed;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AnalogueMaxSpeed;

            [MarshalAs(UnmanagedType.U1)]
            public byte SkipCounterReload;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 NewFrequencyConstant1;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 NewFrequencyConstant2;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 NewFrequencyMinSpeed;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 NewFrequencyMaxSpeed;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 4)]
            public OutputConfigureFrequencyDefinition OutputConfigureAnalogueSettings;

            [MarshalAs(UnmanagedType.I2)]
            public Int16 VoltageOffset;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 CanOutputIdentifier5;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 GpsVelocityZero;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 BrakeTriggerActivationSpeed;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 BrakeVelocityZero;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 BrakeTriggerReload;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 LogChannels3;

            [MarshalAs(UnmanagedType.U1)]
            public byte VciVehicleCanBtr0;

            [MarshalAs(UnmanagedType.U1)]
            public byte VciVehicleCanBtr1;

            [MarshalAs(UnmanagedType.U1)]
            public byte KeepLoggingTime;

            [MarshalAs(UnmanagedType.U1)]
            public byte ClosedCanBus;

            [MarshalAs(UnmanagedType.R4)]
            public float CoastTime;

            [MarshalAs(UnmanagedType.U1)]
            public byte ReceiverTime;

            [MarshalAs(UnmanagedType.U4)]
            public uint OptionsFlags;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 LogChannels2b;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 TelemetryChannels2b;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 CanOutputIdentifier6;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 CanOutputIdentifier7;

            [MarshalAs(UnmanagedType.R4)]
            public float HeadingOffset;

            [MarshalAs(UnmanagedType.U1)]
            public byte Contrast;

            [MarshalAs(UnmanagedType.U1)]
            public byte Brightenss;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsVelocitySmoothPosition;

            [MarshalAs(UnmanagedType.U1)]
            public byte DgpsMode;

            [MarshalAs(UnmanagedType.R4)]
            public float PitchOffset;

            [MarshalAs(UnmanagedType.R4)]
            public float RollOffset;

            // Spare 13
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public byte[] Spare;

            /// <summary>
            /// The 13 Spare bytes just before this field keep OverTemperature and everything after
            /// it at fixed offsets. Changing their count moves all later fields.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 OverTemperature;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 OverTemperatureHysterisis;

            [MarshalAs(UnmanagedType.U1)]
            public byte SerialRate;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 GroupPollIdentifier;

            [MarshalAs(UnmanagedType.U1)]
            public byte HardwareLevel;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsSpeed;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] OldGpsSpeed;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] TempGpsSpeed;

            /// <summary>
            /// Each ByValArray is stored inline as exactly SizeConst elements. The 16 here, like
            /// the other counts below, is part of the byte layout rather than a capacity that can
            /// grow.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public CanModulesDefinition[] CanModules;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public OutputConfigureAnalogueOutputDefinition[] AnalogueOutput;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public OutputConfigureDigitalOutputDefinition[] DigitalOutput;

            [MarshalAs(UnmanagedType.U1)]
            public byte UseNewProtocol;

            [MarshalAs(UnmanagedType.U1)]
            public byte Packed;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ModuleData;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ConversionIdentifier;

            [MarshalAs(UnmanagedType.U1)]
            public byte ModuleCount;

            /// <summary>
            /// Takes exactly the 9 bytes laid out by VboxSxSlCanSettingsDefinition.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct, SizeConst = 9)]
            public VboxSxSlCanSettingsDefinition CanSettingsVBox;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public CanSlotConfigurationDefinition[] CanSlotConfiguration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public CanChannelSetupDefinition[] CanChannelSetup;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public StringElevenBytes[] ChannelName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public StringTenBytes[] ChannelUnits;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public ChannelExtraInformationDefinition[] ChannelInfo;

            /// <summary>
            /// MarshalAs U1 makes this enum one byte in the layout, instead of the four bytes its
            /// default int underlying type would take.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public VelocityUnits Units;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine1Separation;

            /// <summary>
            /// Marshalled as one byte like Units, so any ApplicationStatus value written here must
            /// fit in 0 to 255.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public ApplicationStatus ApplicationMode;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1SwapAntenna;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine1GpsVelocitySmooth;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine1GpsSlipSmooth;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1AntennaLevel;

            [MarshalAs(UnmanagedType.U1)]
            public byte UsbMode;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 6)]
            public KalmanFilterDefinition KalmanFilter;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1GyroAid;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine2SwapAntenna;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine2GpsVelocitySmooth;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine2GpsSlipSmooth;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine2AntennaLevel;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine2GyroAid;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine2Separation;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine1PitchSmooth;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine1RollSmooth;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1IiRGpsSlipSmooth;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1IiRGpsPitchSmooth;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1IiRGpsRollSmooth;

            [MarshalAs(UnmanagedType.U1)]
            public PhantomUnitType PhantomUnitType;

            [MarshalAs(UnmanagedType.U1)]
            public byte TimeOffset;

            [MarshalAs(UnmanagedType.U1)]
            public byte internalVciModuleRequired;

            // Spare 142
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 142)]
            public byte[] Spare2;

            /// <summary>
            /// The 142 Spare2 bytes before this thirty-two-entry array hold it, PhantomUnitMarine
            /// and the rest of the tail at fixed offsets. Altering any array count or spare length
            /// moves them all.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public CanModuleConfigurationDefinition[] CanModuleConfiguration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public PhantomUnitDefinition[] PhantomUnitMarine;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public StringElevenBytes[] ChannelNameMarine;

            // Spare 76
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 76)]
            public byte[] Spare3;

            /// <summary>
            /// Reached after the 76 Spare3 bytes. That block must keep its declared length for
            /// these floats to line up with the stored image.
            /// </summary>
            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine1GpsLongAccSmooth;

            [MarshalAs(UnmanagedType.R4)]
            public float GpsEngine1GpsLatAccSmooth;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public PhantomUnitDefinition[] publicVci;

            /// <summary>
            /// These 308 reserved bytes keep the two IIR smoothing bytes and the PhantomUnit array
            /// at their fixed positions.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 308)]
            public byte[] Spare4;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1IirGpsLatAccSmooth;

            [MarshalAs(UnmanagedType.U1)]
            public byte GpsEngine1IirGpsLongAccSmooth;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public PhantomUnitDefinition[] PhantomUnit;

            /// <summary>
            /// Signature and Checksum are the last two fields, so with Pack = 1 they fill the final
            /// six bytes of the image, four and two in that order.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Signature;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Checksum;
        }
    }
}
