/*
 * Model turns a raw EEPROM byte image into a struct whose fields map onto fixed byte offsets,
 * using StructureFunctions.Create for the conversion. EepromDefinition lays the fields out in
 * order with no padding, and VBoxCanSettingsDefinition is embedded inline at a fixed point.
 * Because of this, reordering, adding or resizing any field moves every later offset.
 */
using Melmevo.Core;
using System;
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    internal class Model
    {
        internal EepromDefinition eeprom;
        /// <summary>
        /// The boxed object returned by Create is unboxed into the struct, so later edits change
        /// this copy and not the source bytes.
        /// </summary>
        internal Model(byte[] data) { eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition)); }


        /// <summary>
        /// With Pack = 1, offsets are running sums of field sizes: 1 + 25 + 20 + 20 + 1 + 4 + 1 + 8
        /// + 4 + 1 + 155 puts VBoxCanSettings at byte 240.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
                internal struct EepromDefinition
                {
                    internal byte locationZero;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
                    internal sbyte[] EepromVersionString;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
                    internal sbyte[] EepromVersionDate;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
                    internal sbyte[] EepromVersionTime;
                    internal byte EepromVersionSaved;
                    internal  uint GroupPollIdentifier;
                    internal byte UseNewProtocol;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    internal byte[] ModuleData;
                    internal uint ConversionIdentifier;
                    internal byte IsPacked;
                    /// <summary>
                    /// This padding fixes where VBoxCanSettings begins, so changing its size shifts
                    /// every block after it.
                    /// </summary>
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 155)]
                    internal byte[] Spare;
                    internal VBoxCanSettingsDefinition VBoxCanSettings;
                    /// <summary>
                    /// Spare1 fills bytes 249 to 255, so CanSlotConfiguration starts at byte 256.
                    /// </summary>
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
                    internal byte[] Spare1;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    internal CanSlotConfigurationDefinition[] CanSlotConfiguration;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                    internal byte[] Spare2;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    internal ChannelScaleOffsetDefinition[] ChannelScaleOffset;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 112)]
                    internal byte[] Spare3;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    public StringElevenBytes[] ChannelName;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    internal byte[] Spare4;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    public StringTenBytes[] ChannelUnits;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    internal ChannelScaleOffsetDefinition[] Channelcalibrate;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                    internal byte[] Spare5;
                    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                    internal ChannelExtraInformationDefinition[] ChannelExtraInformation;
                }       

        /// <summary>
        /// The fields add up to exactly 9 bytes (1+2+1+2+1+1+1), which matches Size, so nothing is
        /// padded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 9)]
        internal struct VBoxCanSettingsDefinition
        {
            internal byte Mode;
            /// <summary>
            /// With no packing padding, Baud sits at offset 1 rather than being aligned to 2.
            /// </summary>
            internal UInt16 Baud;
            internal byte TxCount;
            internal UInt16 Timer;
            internal byte LogRate;
            internal byte ConvertSlot;
            internal byte ExtendedIdents;
        }
    }
}
