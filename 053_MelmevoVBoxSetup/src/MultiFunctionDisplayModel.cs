/*
 * Describes the byte layout of a multi-function display's settings block as packed sequential
 * structs, and wraps one such block together with a copy of a list of parameter names. The
 * constructor hands the raw bytes to StructureFunctions.Create and keeps the resulting
 * EepromDefinition, which holds every nested struct and fixed-size array in field order. Every
 * struct uses Pack = 1, so field offsets are plain running byte counts, and changing the order,
 * the type or any SizeConst of a field moves every field after it.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;

    using Melmevo.Core;

    public class MultiFunctionDisplayModel
    {
        internal EepromDefinition Eeprom;

        internal List<string> Parameters;

        internal MultiFunctionDisplayModel(byte[] data, List<String> parameters)
        {
            // The result is unboxed to EepromDefinition, so Create must return that struct type or
            // the cast throws InvalidCastException.
            this.Eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
            // Copies the names into a new list, so later changes to the caller's list do not show
            // here; a null list throws ArgumentNullException.
            this.Parameters = new List<string>(parameters);
        }

        #pragma warning disable SA1134 // Attributes should not share line
        /// <summary>
        /// Size = 26 fixes each CAN channel entry at 26 bytes, so each 32-entry array of them in
        /// EepromDefinition takes 832 bytes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 26)]
        internal struct CanChannelDefinition
        {
            internal uint Identifier;
            internal StringElevenBytes Name;
            internal StringTenBytes Units;
            internal byte channel;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 8)]
        internal struct DriveByNoiseDefinition
        {
            internal float Value;
            internal uint RawValue;
        }

        /// <summary>
        /// No Size is given, so the block's length is the sum of its fields with no padding; the
        /// two 8-byte main screens, the 2-byte target screen and the 4-byte lap screen fill bytes 0
        /// to 21, so Spare1 is byte 22, Brightness 23 and NotifyOnBrakeTrigger 33.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal struct EepromDefinition
        {
            internal MainScreenDefinition MainScreen1;
            internal MainScreenDefinition MainScreen2;
            internal ScreenParameterDefinition TargetScreen;
            internal LapTimingScreenDefinition LapTimingScreen;
            internal byte Spare1;
            internal byte Brightness;
            internal byte Spare2;
            internal byte Contrast;
            internal byte VelocityIsMph;
            internal byte DistanceIsMetres;
            internal byte IsFourParams;
            internal byte DefaultLanguage;
            internal byte IsSplitFromStart;
            internal byte PulseDigitalOutput;
            internal byte CanBaudRate;
            internal byte NotifyOnBrakeTrigger;

            /// <summary>
            /// Eight 16-byte splits stored inline, bytes 34 to 161.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
            internal SplitDefinition[] Splits;

            /// <summary>
            /// Spare arrays are part of the layout: resizing or removing one shifts every later
            /// field; Spare3 takes bytes 162 to 166, so AlternateLanguage is byte 167.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 5)]
            internal byte[] Spare3;

            internal byte AlternateLanguage;
            /// <summary>
            /// Target takes the 11 bytes 168 to 178 and Spare4 the next two, so AccelTestEndSpeed
            /// starts at byte 181.
            /// </summary>
            internal TargetDefinition Target;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 2)]
            internal byte[] Spare4;

            internal StringThreeBytes AccelTestEndSpeed;
            internal StringThreeBytes AccelTestStartSpeed;
            internal StringThreeBytes DecelTestEndSpeed;
            internal StringThreeBytes DecelTestStartSpeed;
            internal StringFiveBytes AccelTestDistance;
            internal byte Spare5;
            internal byte CanDataFormat;
            internal byte CanChannelsInUse;

            /// <summary>
            /// 32 entries of 26 bytes, 832 bytes inline.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
            internal CanChannelDefinition[] CanChannels;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 95)]
            internal byte[] Spare6;

            /// <summary>
            /// Twenty 4-byte lap times, 80 bytes.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 20)]
            internal uint[] LapTimes;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 16)]
            internal byte[] Spare7;
            internal byte GeneralParameterStart;
            internal byte GeneralParameterEnd;
            internal byte AccelParameterStart;
            internal byte AccelParameterEnd;
            internal byte DecelParameterStart;
            internal byte DecelParameterEnd;
            internal byte LapParameterStart;
            internal byte LapParameterEnd;
            internal short Mfdd80;
            internal short Mfdd10;
            internal byte FreezeResults;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 315)]
            internal byte[] Spare8;

            /// <summary>
            /// Eight 23-byte preset tests, 184 bytes.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
            internal PreSetTestDefinition[] PreSetTests;

            internal StringThreeBytes BeepAtSpeed;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 13)]
            internal byte[] Spare9;

            /// <summary>
            /// Four 8-byte entries, 32 bytes.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 4)]
            internal DriveByNoiseDefinition[] DriveByNoise;

            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
            internal byte[] Spare10;

            /// <summary>
            /// A second block of 32 CAN channel entries, another 832 bytes, and the last field of
            /// the layout.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
            internal CanChannelDefinition[] CanChannels2;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 4)]
        internal struct LapTimingScreenDefinition
        {
            internal byte TopLeft;
            internal byte TopRight;
            internal byte BottomLeft;
            internal byte BottomRight;
        }

        /// <summary>
        /// Four 2-byte screen parameters make the 8 bytes given in Size.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 8)]
        internal struct MainScreenDefinition
        {
            internal ScreenParameterDefinition TopLeft;
            internal ScreenParameterDefinition TopRight;
            internal ScreenParameterDefinition BottomLeft;
            internal ScreenParameterDefinition BottomRight;
        }

        /// <summary>
        /// Size = 23 fixes each preset test at 23 bytes, the stride of PreSetTests.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 23)]
        internal struct PreSetTestDefinition
        {
            internal StringElevenBytes Name;
            internal StringFiveBytes Distance;
            internal StringThreeBytes StartSpeed;
            internal StringThreeBytes EndSpeed;
            internal byte UseTrigger;
        }

        /// <summary>
        /// Two bytes per screen position; MainScreenDefinition holds four of them and
        /// EepromDefinition one more as TargetScreen.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 2)]
        internal struct ScreenParameterDefinition
        {
            internal byte Index;
            internal byte IsCan;
        }

        /// <summary>
        /// Four 4-byte ints make 16 bytes; the x2, y2, x1, y1 order is the stored order, so
        /// reordering them reads the wrong values.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 16)]
        internal struct SplitDefinition
        {
            internal int x2;
            internal int y2;
            internal int x1;
            internal int y1;
        }

        /// <summary>
        /// Size fixes 11 bytes: the buzzer byte followed by the two string fields.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Size = 11)]
        internal struct TargetDefinition
        {
            internal byte IsBuzzerEnabled;
            internal StringFiveBytes MinimumValue;
            internal StringFiveBytes TargetValue;
        }
        #pragma warning restore SA1134 // Attributes should not share line
    }
}
