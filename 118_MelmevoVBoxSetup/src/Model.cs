/*
 * Maps a raw byte image of the unit's EEPROM onto a fixed, packed structure so the rest of the
 * setup code can read and change its settings by field name. The constructor hands the bytes to
 * the shared structure helper, which fills in EepromDefinition. The field order and array sizes
 * together define the byte layout that gets serialised back to the unit.
 */
using System.Runtime.InteropServices;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    class Model
    {
        /// <summary>
        /// Working copy of the settings; its fields are changed in place, and the whole struct is
        /// turned back into bytes when the data is written out.
        /// </summary>
        internal EepromDefinition eeprom;

        internal Model(byte[] data)
        {
            eeprom =  (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }


        /// <summary>
        /// Sequential layout with Pack = 1 places each field directly after the previous one with
        /// no padding. Adding, removing, reordering or resizing any field shifts the offset of
        /// every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            /// <summary>
            /// The single byte at offset 0; the version text therefore starts at offset 1.
            /// </summary>
            internal byte LocationZero;

            /// <summary>
            /// Offsets 1 to 25; Version parses the unit's version from this field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;
            /// <summary>
            /// Offsets 26 to 45.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;
            /// <summary>
            /// Offsets 46 to 65, so the three version fields together fill bytes 1 to 65.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;
            
            internal uint LogChannels1;
            internal uint LogChannels2a;
            internal uint TelemetryChannels1;
            internal uint TelemetryChannels2a;
            
            internal ushort DebugBits;
            internal byte Spare;

            internal ushort GpsMinimumSpeed;
            internal ushort GpsMinimumTime;

            internal uint CanOutputIdentifier1;

            internal uint CanOutputIdentifier2;
            internal uint CanOutputIdentifier3;
            internal uint CanOutputIdentifier4;

            internal byte CanBtr0;
            internal byte CanBtr1;

            internal OutputConfigureFrequencyDefinition OutputConfigureOldFrequencySettings;
            internal OutputConfigureFrequencyDefinition OutputConfigureOldAnalogueSettings;

            internal byte SkipCounterReload;

            /// <summary>
            /// ViewModel passes these two blocks to OutputConfigure and uploads each one as a
            /// separate block.
            /// </summary>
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
            /// Reserved bytes. They must keep their exact size so the fields after them stay at the
            /// right offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 58)]
            internal byte[] Spare2;

            internal byte SerialRate;
            internal int GroupPollIdentifier;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            internal byte[] Spare3;  

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal CanModulesDefinition[] CanModules;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 832)]
            internal byte[] Spare4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal OldCanModuleDefinition[] OldCanModule;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
            internal byte[] Spare5;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            internal CanModuleConfigurationDefinition[] CanModuleConfiguration;
        }
    }
}
