/*
 * Turns a raw EEPROM byte image into a typed record: the constructor hands the bytes to
 * StructureFunctions.Create along with the EepromDefinition type and keeps the result as the
 * eeprom field. EepromDefinition mirrors the byte image field by field. Its nested arrays of
 * CanModulesDefinition, CanModuleConfigurationDefinition and PhantomUnitDefinition carry
 * per-module and per-channel settings. The InternalVci entries and the VciEnabled flag are the
 * inputs that the Vci class's constructor takes.
 */
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    internal class Model
    {
        internal EepromDefinition eeprom;

        internal Model(byte[] data)
        {
            // The cast requires Create to return an EepromDefinition; any other object makes the
            // cast throw InvalidCastException.
            eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// Sequential layout with Pack = 1 places fields in declaration order with no padding, so
        /// each field's offset is the sum of the sizes before it. For example, LogChannels1 starts
        /// at byte 1 + 25 + 20 + 20 = 66.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            public byte LocationZero;

            /// <summary>
            /// Each ByValArray SizeConst sets a fixed element count, so changing one shifts every
            /// later field's offset.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public sbyte[] EepromVersionString;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] EepromVersionDate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] EepromVersionTime;

            public int LogChannels1;
            public int LogChannels2;
            public int TelemetryChannels1;
            public int TelemetryChannels2;
            public ushort DebugBits;
            public byte CompatibilityMode;
            public ushort GpsMinimumSpeed;
            public ushort GpsMinimumTime;
            public int CanOutputIdentifier1;
            public int CanOutputIdentifier2;
            public int CanOutputIdentifier3;
            public int CanOutputIdentifier4;
            public byte CanBtr0;
            public byte CanBtr1;
            public byte DebugOutput;
            public byte SerialOutput;

            /// <summary>
            /// The Spare arrays occupy bytes between named fields, so the fields that follow them
            /// stay at their byte positions; removing or resizing one moves everything after it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 49)]
            public byte[] Spare;
            public int CanOutputIdentifier5;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] Spare2;
            public uint CanOutputIdentifier6;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 42)]
            public byte[] Spare3;
            public int GroupPollIdentifier;
            public byte HardwareLevel;
            public ushort LogSkipRate;
            public int LocalTimeZoneOffset;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Spare4;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public CanModulesDefinition[] CanModules;

            public int AlwaysCreatenewFile;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 90)]
            public byte[] Spare5;

            public byte ModuleCount;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 993)]
            public byte[] Spare6;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public CanModuleConfigurationDefinition[] CanModuleConfiguration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)]
            public byte[] Spare7;
            public float GpsLateralAccelerationSmoothLevel;
            public float GpsLongitudinalAccelerationSmoothLevel;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public PhantomUnitDefinition[] InternalVci;

            public byte VciEnabled;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 131)]
            public byte[] Spare8;

            public ushort PreviousLogSkipRate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public CanModulesDefinition[] PreviousCanModules;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] LastFileName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Signature;

            public ushort Checksum;
        }
    }
}
