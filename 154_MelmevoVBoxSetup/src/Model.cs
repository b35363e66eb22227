/*
 * Maps the unit's raw EEPROM bytes onto a packed, sequential struct so that each setting can be
 * read and written as a field. The constructor turns a byte array into an EepromDefinition through
 * StructureFunctions.Create, and the nested structs describe the fixed-size records embedded in
 * it. Because the eeprom field is a mutable struct, callers change it in place through
 * model.eeprom; edits made to a copied-out local never reach the model.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;
    using System;
    using System.Runtime.InteropServices;

    internal class Model
    {
        internal EepromDefinition eeprom;

        internal Model(byte[] data)
        {
            this.eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// Two 4-byte uints give exactly the declared 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
        internal struct AccelerationCalibrationDefinition
        {
            internal uint Offset;
            internal uint Gain;
        }

        /// <summary>
        /// Pack = 1 removes padding, so 2 + 4 + 4 bytes fill the declared Size of 10 with no gap
        /// after Status.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 10)]
        internal struct ChanelInformationDefinition
        {
            internal ushort Status;
            internal float Scale;
            internal float Offset;
        }

        /// <summary>
        /// Field order and every SizeConst fix each byte offset. Inserting, removing or resizing a
        /// field shifts everything after it and corrupts reads and writes. The version strings and
        /// version byte take offsets 1..66.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            /// <summary>
            /// Sits at offset 0; the 25, 20 and 20-byte version arrays follow at offsets 1, 26 and
            /// 46, and EEpromVersion sits at 66.
            /// </summary>
            internal byte LocationZero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;
            internal byte EEpromVersion;
            /// <summary>
            /// Starts at offset 67, right after the version byte, because packing leaves no
            /// alignment gap before this 4-byte value.
            /// </summary>
            internal uint GroupPollIdentifier;
            internal byte UseNewProtocol;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            internal byte[] ModuleData;
            /// <summary>
            /// Occupies offsets 79 to 84, the six bytes declared by VBoxCanSettingsDefinition.
            /// </summary>
            internal VBoxCanSettingsDefinition VBoxCanSettings;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            internal CanSlotConfigurationDefinition[] CanSlotConfiguration;
            internal byte MaximumOverSamples;
            internal byte InertialCalibrationSmoothing;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int16[] GyroOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal byte[] Spare1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            internal ChanelInformationDefinition[] ChannelInformation;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
            internal byte[] Spare2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            internal StringTenBytes[] ChannelUnits;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            internal StringElevenBytes[] ChannelName;
            internal ChannelScaleOffsetDefinition TemperatureCalibration;
            internal byte CalibrationMode;
            internal byte InertialSmoothing;
            internal GCompensationDefinition GCompensation;
            internal byte TemperatureSmoothing;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal AccelerationCalibrationDefinition[] AccelerationCalibration;
            internal byte Spare3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal YawCalibrationDefinition[] YawCalibration;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            internal byte[] Spare4;
        }

        /// <summary>
        /// Six arrays of three 2-byte gains give 36 bytes; element n of each array belongs to gyro
        /// axis n.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 36)]
        internal struct GCompensationDefinition
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int16[] XPositiveGain;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int16[] XNegativeGain;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int16[] YPositiveGain;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int16[] YNegativeGain;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int16[] ZPositiveGain;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal Int16[] ZNegativeGain;
        }

        /// <summary>
        /// 1 + 2 + 2 + 1 bytes; Pack = 1 keeps Timer at offset 1 rather than aligning it to 2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 6)]
        internal struct VBoxCanSettingsDefinition
        {
            internal Byte Mode;
            internal ushort Timer;
            internal ushort Baud;
            internal byte ExtendedIdents;
        }

        /// <summary>
        /// 198 four-byte offsets (792 bytes) followed by 198 two-byte gains (396 bytes) make the
        /// declared 1188.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1188)]
        internal struct YawCalibrationDefinition
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 198)]
            internal int[] Offset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 198)]
            internal Int16[] Gain;
        }
    }
}
