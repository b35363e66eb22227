/*
 * Maps a raw EEPROM byte image onto a sequential, byte-packed structure so its settings can be
 * read and edited as named fields. The constructor passes the bytes to StructureFunctions.Create,
 * and the ViewModel turns the struct back into bytes with StructureFunctions.StructureToByteArray.
 * Field order and sizes in these structs therefore fix the byte offset of every setting.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    ///     Model containing all of the variables required for the upload and download process.
    /// </summary>
    internal class Model
    {
        #region Fields

        /// <summary>
        /// The whole EEPROM image. The ViewModel reads and writes its fields in place, so edits
        /// stay here until the struct is serialised again.
        /// </summary>
        internal EepromDefinition eeprom;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initialises the Model.
        /// </summary>
        /// <param name="data">The data to generate the model.</param>
        internal Model(byte[] data)
        {
            // Field values are taken from the bytes in declaration order because of the
            // sequential, Pack = 1 layout declared below.
            eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        #endregion

        #region Structs

        /// <summary>
        /// Pack = 1 removes padding and the ByValArray fields are marshalled inline, so changing
        /// any SizeConst or the order of fields moves every later offset.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            #region Fields

            internal byte LocationZero;
            internal VBoxCanSettingsDefinition VBoxCanSettings;

            /// <summary>
            /// Holds the slots for channels 0 to 7. Channels 8 and up use
            /// CanSlotConfiguration9To12, which sits later in the image.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal CanSlotConfigurationDefinition[] CanSlotConfiguration1To8;

            internal byte EEpromVersion;
            internal uint ConversionIdentifier;
            internal byte IsPacked;
            internal byte UnitType;
            internal uint GroupPollIdentifier;
            internal byte UseNewProtocol;

            /// <summary>
            /// The ViewModel reads and writes byte 2 of this array as the CAN data format.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] ModuleData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal CanSlotConfigurationDefinition[] CanSlotConfiguration9To12;

            /// <summary>
            /// Parsed by GetVersion, but only for unit type 5 with sub type 50.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 185)]
            internal byte[] Spare1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            internal ChannelScaleOffsetDefinition[] ChannelScaleOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            internal byte[] Spare2;
            /// <summary>
            /// ChannelName, ChannelUnits, ChannelScaleOffset and the CAN slot arrays are parallel
            /// and share one channel index.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public StringElevenBytes[] ChannelName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 124)]
            internal byte[] Spare3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public StringTenBytes[] ChannelUnits;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 136)]
            internal byte[] Spare4;
            /// <summary>
            /// The ViewModel reads the ADC frequency ranges from ExtraInfo[0] of entries 8 and 9.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            internal ChannelExtraInformationDefinition[] ChannelExtraInformation;

            #endregion
        }

        /// <summary>
        /// Size = 9 equals the field total of 1+2+1+2+1+1+1 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 9)]
        internal struct VBoxCanSettingsDefinition
        {
            #region Fields

            internal byte Mode;
            /// <summary>
            /// Raw baud code. The BaudRate property reads any code that DefaultBaudRate does not
            /// define as BAUD_500.
            /// </summary>
            internal ushort Baud;
            internal byte TxCount;
            internal ushort Timer;
            internal byte Timer1PreScale;
            internal byte Timer3PreScale;
            /// <summary>
            /// The ViewModel stores 255 for true and 0 for false, and any non-zero value reads as
            /// true.
            /// </summary>
            internal byte ExtendedIdents;

            #endregion
        }

        #endregion
    }
}
