/*
 * Turns a raw EEPROM image into a typed view: the constructor hands the byte array and the
 * EepromDefinition type to StructureFunctions.Create and keeps the result in the public eeprom
 * field. EepromDefinition mirrors the image byte for byte, so field order, the packing and every
 * SizeConst decide which bytes each field reads. Callers read and change settings through eeprom
 * directly. Because it is a struct held in a field, an assignment such as model.eeprom.CanBtr0 = x
 * changes the stored value. Copying eeprom into a local detaches it, except for its array fields,
 * which stay shared references.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The attribute only silences a code-analysis rule and changes nothing at run time.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class Model
    {
        /// <summary>
        /// The result of Create is cast straight to EepromDefinition, so if it returns an object of
        /// any other type the constructor throws InvalidCastException.
        /// </summary>
        public Model(byte[] data)
        {
            this.eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// Size makes each element take at least 27 bytes, so each 8-element array of these in
        /// EepromDefinition spans at least 216 bytes of the image.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 27)]
        public struct VehicleSeparationDefinition
        {
            public ChannelScaleOffsetDefinition ScaleOffset;
            public StringTenBytes Name;
            public StringNineBytes Units;
        }
        /// <summary>
        /// Holds the decoded image; settings are edited by assigning to this field or to its
        /// members.
        /// </summary>
        public EepromDefinition eeprom;

        /// <summary>
        /// Pack = 1 puts fields back to back with no alignment gaps, and Size makes the struct span
        /// at least 4096 bytes. Worked offsets: LocationZero is byte 0, and the three version
        /// arrays take 25, 20 and 20 bytes starting at 1, 26 and 46. LogChannels1 therefore starts
        /// at byte 66, and GpsMinimumSpeed lands unaligned at byte 85.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4096)]
        public struct EepromDefinition
        {
            public byte LocationZero;
            /// <summary>
            /// ByValArray with SizeConst stores exactly that many elements inline, and the version
            /// text is kept as raw signed bytes rather than a string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public sbyte[] EepromVersionTime;

            public uint LogChannels1;
            public uint LogChannels2a;
            public uint TelemetryChannels1;
            public uint TelemetryChannels2a;

            public UInt16 DebugBits;
            public byte CompatibilityMode;

            public UInt16 GpsMinimumSpeed;
            public UInt16 GpsMinimumTime;

            public UInt32 CanOutputIdentifier1;
            public UInt32 CanOutputIdentifier2;
            public UInt32 CanOutputIdentifier3;
            public UInt32 CanOutputIdentifier4;

            public byte CanBtr0;
            public byte CanBtr1;

            public UInt32 CanOutputIdentifierF;
            public UInt32 FrequencyConstant2;
            public UInt16 FrequencyMinSpeed;
            public UInt16 FrequencyMaxSpeed;

            public UInt32 AnalogueConstant1;
            public UInt32 AnalogueConstant2;
            public UInt16 AnalogueMinSpeed;
            public UInt16 AnalogueMaxSpeed;

            public byte SkipCounterReload;
            public OutputConfigureFrequencyDefinition OutputConfigureFrequency;

            public UInt32 NewAnalogueConstant1;
            public UInt32 NewAnalogueConstant2;
            public UInt16 NewAnalogueMinSpeed;
            public UInt16 NewAnalogueMaxSpeed;
            public Int16 VoltageOffset; //in mV
            public UInt32 CanOutputIdentifier5;

            public UInt16 GpsVelocityZero;
            public UInt16 BrakeTriggerActivationSpeed;
            public UInt16 BrakeVelocityZero;
            public UInt16 BrakeTriggerReload;
            public UInt32 LogChannels3;
            public byte VciVehicleCanBtr0;
            public byte VciVehicleCanBtr1;
            public byte KeepLoggingTime;
            public byte ClosedCanBus;

            public Single CoastTime;
            public byte ReceiverTime;
            public UInt32 OptionsFlags;
            public uint LogChannels2b;
            public uint TelemetryChannels2b;
            public uint CanOutputIdentifier6;
            public uint CanOutputIdentifierA;
            public uint CanOutputIdentifierB;
            public uint CanOutputIdentifierC;
            public uint CanOutputIdentifierD;
            public byte CanOutputIdentifierAToIdentifierHEnable;

            public byte Spare; 

            /// <summary>
            /// Although internal, this field still takes one byte of the layout, and removing it
            /// would shift every later field by one.
            /// </summary>
            internal SByte Dtls;

            public byte Spare1;
            public byte VehicleSeperationMode;
            public UInt32 VehicleSeperationModeCode;
            public UInt32 ReceiverTimeOffsetCode;
            public Int32 ReceiverTimeOffset;
            public UInt32 OverTemperature;
            public UInt32 OverTemperatureHysteresis;
            public byte SerialUpdateRate;
            public UInt32 GroupPollIdentifier;
            public byte HardwareLevel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] GpsSpeed;
            public uint CanOutputIdentifierE;
            public byte Spare2;

            /// <summary>
            /// These sixteen inline entries, like every other array here, must keep their element
            /// size for the fields after them to stay at the same offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public CanModulesDefinition[] CanModules;
            public KalmanFilterDefinition KalmanFilter;
            public byte SmiLevel;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Model.VehicleSeparationDefinition[] VehicleSeparationPart1;
            public Double StaticPointLatitudeRadians;
            public Double StaticPointLongitudeRadians;
            public Single OffsetEasting;
            public Single OffsetNorthing;
            public DigitalPulseOutputDefinition DigitalPulseOutput;

            public UInt32 EEpromSpecialCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Model.VehicleSeparationDefinition[] VehicleSeparationPart2;
            public UInt32 CanOutputIdentifierG;

            /// <summary>
            /// The spare arrays reserve room so that the fields after them sit at fixed offsets in
            /// the image, and changing a SizeConst moves everything below it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 346)]
            public byte[] Spare3;

            public byte ModuleCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public OldCanModuleDefinition[] OldCanModule;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
            public byte[] Spare4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public CanModuleConfigurationDefinition[] CanModuleConfiguration;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 345)]
            public byte[] Spare5;
            public byte CanBusConfig;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public VciUnitDefinition[] InternalVCI;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public AdvancedLoggingFilterDefinition[] AdvancedLoggingFilter;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public VBox3AnalogueOutputDefinition[] AnalogueOutput;
            /// <summary>
            /// If the fields end before byte 4096, the bytes left up to the declared Size map to no
            /// field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public AnalogueDefinition[] InternalAnalogue;
            
        }
    }
}
