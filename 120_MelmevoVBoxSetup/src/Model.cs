/*
 * Maps a raw byte image onto a fixed binary layout so that its settings can be read as typed
 * fields. Model converts the bytes once, in its constructor, and keeps the result in the eeprom
 * field. The nested struct's field order, sizes and packing decide where each value sits in the
 * image.
 */
namespace Melmevo.VBox.Setup
{
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Runtime.InteropServices;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    using Melmevo.Comms.Serialisation;
    using Melmevo.Core;
    using Melmevo.FileRoutines;
    using Melmevo.Setup.Framework.Interfaces.Communications;
    using Melmevo.Setup.Framework.Interfaces.ToolSetup;
    using Melmevo.Utilities;
    using Melmevo.WPF.Utilities;

    internal class Model
    {
        /// <summary>
        /// Holds the converted image as an internal mutable field, so other code in the assembly
        /// reads and changes its fields directly.
        /// </summary>
        internal EepromDefinition eeprom;

        internal Model(byte[] data)
        {
            // StructureFunctions.Create is given the struct's type, and the cast relies on it
            // returning a boxed EepromDefinition.
            this.eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// With Sequential and Pack = 1, fields lie back to back in declaration order with no
        /// alignment padding. LocationZero takes byte 0, and the three text arrays take bytes 1 to
        /// 65 (25 + 20 + 20), so LogChannels1 starts at offset 66.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            internal byte LocationZero;

            /// <summary>
            /// ByValArray with SizeConst stores the array inline at a fixed length, here 25 signed
            /// bytes rather than a string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;

            internal uint LogChannels1;

            internal uint LogChannels2a;

            internal uint TelemetryChannels1;

            internal uint TelemetryChannels2a;

            internal ushort DebugBits;

            /// <summary>
            /// DebugBits sits at offset 82 after the four uints, so this byte is at 84 and pushes
            /// GpsMinimumSpeed to the odd offset 85.
            /// </summary>
            internal byte Spare;

            internal ushort GpsMinimumSpeed;

            internal ushort GpsMinimumTime;

            internal uint CanOutputIdentifier1;

            internal uint CanOutputIdentifier2;

            internal uint CanOutputIdentifier3;

            internal uint CanOutputIdentifier4;

            internal byte CanBtr0;

            internal byte CanBtr1;

            /// <summary>
            /// Nested structs are embedded inline, so each one's marshalled size shifts every later
            /// offset.
            /// </summary>
            internal OutputConfigureFrequencyDefinition OutputConfigureOldFrequencySettings;
            internal OutputConfigureFrequencyDefinition OutputConfigureOldAnalogueSettings;

            internal byte SkipCounterReload;

            public OutputConfigureFrequencyDefinition OutputConfigureFrequencySettings;

            public OutputConfigureFrequencyDefinition OutputConfigureAnalogueSettings;

            internal short VoltageOffset;

            internal uint CanOutputIdentifier5;

            internal ushort GpsVelocityZero;

            internal ushort BrakeTriggerActivationSpeed;

            internal ushort BrakeVelocityZero;

            internal ushort BrakeTriggerReload;

            internal int LogChannels3;

            internal byte VciVehicleCanBtr0;

            internal byte VciVehicleCanBtr1;

            internal byte KeepLoggingTime;

            internal byte ClosedCanBus;

            internal byte VelocitySmoothLevel;

            internal byte VelocitySmoothLevel2;

            internal byte LateralAccelerationSmoothLevel;

            internal byte LongitudinalAccelerationSmoothLevel;

            /// <summary>
            /// These spare arrays fill bytes so that the fields after them keep their offsets;
            /// changing a SizeConst moves everything below it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 58)]
            internal byte[] Spare2;

            internal byte SerialRate;
            internal int GroupPollIdentifier;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            internal byte[] Spare3;

            /// <summary>
            /// Arrays of structs are inline too, so the 16 entries here take 16 times that struct's
            /// size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal CanModulesDefinition[] CanModules;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 832)]
            internal byte[] Spare4;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal OldCanModuleDefinition[] OldCanModule;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
            internal byte[] Spare5;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            internal CanModuleConfigurationDefinition[] CanModuleConfiguration;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1728)]
            internal byte[] Spare6;
        }
    }
}
