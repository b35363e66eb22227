/*
 * Maps a raw EEPROM image onto nested packed structs. The Model constructor turns the byte array
 * into an EepromDefinition through StructureFunctions.Create and keeps the result in a field that
 * other internal code can reach. Every struct uses sequential layout with Pack = 1, so fields sit
 * back to back with no padding. Fixed Size values and ByValArray lengths pin each offset, so
 * reordering or resizing any field shifts everything after it in the image.
 */
using System;
using System.Runtime.InteropServices;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    internal class Model
    {
        internal EepromDefinition eeprom;

        internal Model(byte[] data)
        {
            // The whole image is read in one call with the struct type, and the result is cast
            // back to EepromDefinition.
            this.eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// Size fixes the struct at 40 bytes whatever its members add up to, which keeps each of
        /// the 16 CanChannelInformation entries at a 40-byte stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 40)]
        internal struct ChannelInformationDefinition
        {
            internal StringTenBytes Name;

            internal StringNineBytes Units;

            internal byte Spare;

            internal ChannelScaleOffsetDefinition ScaleOffset;

            internal ChannelExtraInformationDefinition Information;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 5)]
        internal struct DataSinkDefinition
        {
            /// <summary>
            /// The enum's default underlying type is int, so Type takes 4 bytes and Index 1, which
            /// makes the declared Size of 5.
            /// </summary>
            internal DataSinkType Type;

            internal byte Index;
        }

        internal enum DataSinkType
        {
            /// <summary>
            /// Unassigned has value 0, so a zeroed sink entry reads as Unassigned.
            /// </summary>
            Unassigned,

            DigitalLevel,

            DigitalFrequency,

            Analogue,

            Vci,

            ObdII
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 5)]
        internal struct DataSourceDefinition
        {
            internal DataSourceType Type;

            internal byte Index;
        }

        /// <summary>
        /// There is no Size attribute, so the total length is the sum of the fields in order.
        /// Signature and Checksum are the last fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {           
            internal byte LocationZero;

            /// <summary>
            /// ByValArray with SizeConst stores the array inline at a fixed length; here that is 25
            /// signed bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;

            internal byte CanBtr0;

            internal byte CanBtr1;

            internal int GroupPollIdentifier;

            internal uint ConversionIdentifier;

            internal byte HardwareLevel;

            internal byte IsPacked;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal byte[] Spare;

            internal VBoxCanSettingsDefinition VBoxCanSettings;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal CanSlotConfigurationDefinition[] CanSlotConfiguration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal ChannelInformationDefinition[] CanChannelInformation;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] ModuleData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal ChannelScaleOffsetDefinition[] AdcChannelCalibration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal byte[] AdcCalibrated;

            internal uint ApplicationMode;

            internal OutputChannelsDefinition OutputChannels;

            internal InputChannelsDefinition InputChannels;

            internal InputsSetupDefinition InputsSetup;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal byte[] Thermocouple1Calibrated;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal float[] ThermocoupleCalibrationOffset;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal byte[] Thermocouple2Calibrated;

            internal byte OperationMode;

            /// <summary>
            /// This padding of 1961 bytes sits between OperationMode and Signature, so its length
            /// decides where Signature and Checksum fall.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1961)]
            internal byte[] Spare2;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal byte[] Signature;

            internal ushort Checksum;
        }

        /// <summary>
        /// 1092 = 4 bytes for ActiveChannels plus 32 channels of 34 bytes each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1092)]
        internal struct InputChannelsDefinition
        {
            /// <summary>
            /// A uint has 32 bits, matching the 32 Channels entries.
            /// </summary>
            internal uint ActiveChannels;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            internal VirtualInputChannelDefinition[] Channels;
        }

        /// <summary>
        /// 70 = 1 + 1 + 4 + 2 channels of 32 bytes each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 70)]
        internal struct OutputChannelsDefinition
        {
            internal byte CurrentDigitalChannel;

            internal byte CurrentAnalogueChannel;

            internal uint ActiveChannels;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal VirtualOutputChannelDefinition[] Channels;
        }

        /// <summary>
        /// 12 = 4 + 1 + 1 + 1 + 1 + 2 + 2, so the fields fill the declared Size exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
        internal struct VBoxCanSettingsDefinition
        {
            internal uint ConversionIdentifier;

            internal byte Mode;

            internal byte TxCount;

            internal byte LogRate;

            internal byte ExtendedIdents;

            internal ushort Baud;

            internal ushort Timer;
        }

        /// <summary>
        /// Status is a 2-byte ushort placed between Units and ScaleOffset. This is the only
        /// difference in layout from VirtualOutputChannelDefinition, whose entries are 2 bytes
        /// shorter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 34)]
        internal struct VirtualInputChannelDefinition
        {
            internal StringTenBytes Name;

            internal StringNineBytes Units;

            internal ushort Status;

            internal ChannelScaleOffsetDefinition ScaleOffset;

            internal DataSourceDefinition DataSource;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 32)]
        internal struct VirtualOutputChannelDefinition
        {
            internal StringTenBytes Name;

            internal StringNineBytes Units;

            internal ChannelScaleOffsetDefinition ScaleOffset;

            /// <summary>
            /// The sink is the final 5 bytes of each 32-byte entry.
            /// </summary>
            internal DataSinkDefinition DataSink;
        }
    }
}
