/*
 * Converts between unsigned integers and hexadecimal text, and lays a raw byte image over a packed
 * structure of device settings. Model's constructor turns the bytes into one EepromDefinition
 * through StructureFunctions.Create, so the bytes must follow the field order and sizes declared
 * below. Pack=1 removes padding, so every byte offset follows from declaration order alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    static public class HexValue
    {
        /// <summary>
        /// Casts to uint before formatting, so negative input prints as its two's-complement bits:
        /// -1 with 8 characters gives FFFFFFFF.
        /// </summary>
        static public string IntToHex(int value, uint numberOfCharacters, bool includeLeading_0x = false)
        {
            return IntToHex((uint)value, numberOfCharacters, includeLeading_0x);
        }

        /// <summary>
        /// numberOfCharacters is the minimum digit count for the X format; shorter values are
        /// zero-padded and longer ones are never cut, so (26, 4, false) gives 001A and (26, 1,
        /// true) gives 0x1A.
        /// </summary>
        static public string IntToHex(uint value, uint numberOfCharacters, bool includeLeading_0x)
        {
            string hexAnswer;

            if (includeLeading_0x)
            {
                hexAnswer = "0x" + value.ToString(string.Format("X{0}", numberOfCharacters));
            }
            else
            {
                hexAnswer = value.ToString(string.Format("X{0}", numberOfCharacters));
            }

            return hexAnswer;
        }

        /// <summary>
        /// Returns 0 for empty text or a bare prefix. Everything up to and including the first X,
        /// in either case, is dropped, so 0x1A and 1a both give 26; non-hex text or a value above
        /// FFFFFFFF makes uint.Parse throw.
        /// </summary>
        static public uint HexToInt(string hexNum)
        {
            uint intVal = 0;
            if (hexNum != string.Empty)
            {
                int myIndex = hexNum.ToUpper().IndexOf("X");
                if (myIndex != -1)
                {
                    hexNum = hexNum.Remove(0, myIndex + 1);
                }

                if (hexNum != string.Empty)
                {
                    intVal = uint.Parse(hexNum, System.Globalization.NumberStyles.HexNumber);
                }
            }
            return intVal;
        }
    }

    class Model
    {
        internal EepromDefinition eeprom;
        /// <summary>
        /// Sets the length of the per-channel arrays below, so changing it shifts the offset of
        /// every field after them.
        /// </summary>
        internal const byte MaximumChannelCount = 16;

        internal Model(byte[] data)
        {
            eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }
    

        [StructLayout(LayoutKind.Sequential, Pack=1)]
        internal struct EepromDefinition 
        {
            internal byte locationZero;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 62)]
            internal byte[] Spare;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaximumChannelCount)]
            internal CanSlotConfigurationDefinition[] CANSlotConfiguration;
            internal DEF_CANSettings CanSettings;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] Spare1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaximumChannelCount)]
            internal VehicleSlotConfigurationDefinition[] VehicleSlotConfiguration;
            internal byte UseNewProtocol;
            internal Int32 GroupPollID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] ModuleData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 115)]
            internal byte[] Spare2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaximumChannelCount)]
            internal ChannelInfoDefinition[] ChannelInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3072)]
            internal byte[] Spare3;
        }

        /// <summary>
        /// Size=15 matches the packed fields: 4 + 1 + 1 + 1 + 4 + 4 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1, Size=15)]
        internal struct VehicleSlotConfigurationDefinition 
        {
            internal UInt32 Identifier;
            internal byte Start;
            internal byte Length;
            internal byte Direction;
            internal Single Scale;
            internal Single Offset;
        }

        [StructLayout(LayoutKind.Sequential, Pack=1, Size=24)]
        internal struct ChannelInfoDefinition
        {
            internal StringElevenBytes Name;
            internal StringTenBytes Units;
            internal byte DataType;
            internal short Status;
        }
        /// <summary>
        /// Packs to 8 bytes (1 + 2 + 1 + 2 + 1 + 1). OutgoingId reads extendedIdents to pick its
        /// identifier limit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack = 1)]
        public struct DEF_CANSettings
        {
            public byte mode;
            public ushort baud;
            public byte txCount;
            public ushort timer;
            public byte extendedIdents;
            public byte packed;
        }
    }
}
