using Melmevo.Core;
using Melmevo.VBox.Setup.Shared_Structures;
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    using System.Runtime.InteropServices;
    using Melmevo.VBox.Setup.Shared_Structures;

    /// <summary>
    /// Class <c>Model</c> holds the EEPROM definition
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Defines the EEPROM as a structure
        /// </summary>
        internal EepromDefinition eeprom;

        /// <summary>
        /// Initializes a new instance of the <see cref="Model"/> class.
        /// </summary>
        internal Model(byte[] data)
        {
            // The byte image is mapped directly onto the packed struct, so the order and sizes of
            // the fields below must match the device memory exactly.
            this.eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }

        /// <summary>
        /// Structure defining the contents of Configuration EEPROM
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            /// <summary>
            /// The Eeprom version string
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal sbyte[] EepromVersionString;

            /// <summary>
            /// The Eeprom version
            /// </summary>
            internal byte EEpromVersion; // uc	8 bits

            /// <summary>
            /// Use new protocol to send data
            /// </summary>
            internal byte UseNewProtocol;

            /// <summary>
            /// Actual Group Poll for the logger.
            /// </summary>
            internal uint GroupPollIdentifier;

            /// <summary>
            /// Spare space
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x77)]
            internal byte[] Spare1;

            /// <summary>
            /// Vbox's Generic Can Settings
            /// </summary>
            internal VBoxCanSettingsDefinition VBoxCanSettings;

            /// <summary>
            /// Spare Space
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x6D)]
            internal byte[] Spare2;

            /// <summary>
            /// Holds the Can configuration for 8
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal CanSlotConfigurationDefinition[] CanSlotConfiguration;

            /// <summary>
            /// Spare Space
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal byte[] Spare3;

            /// <summary>
            /// Array of settings for each FIM channel
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal FimSettingsDefinition[] FimSettings;

            /// <summary>
            /// Array of channel definitions
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal ChannelDefinition[] Channel;

            /// <summary>
            /// ModuleData array for the module; position 2 holds the data format
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] ModuleData;

            /// <summary>
            /// Group Poll for the Module
            /// </summary>
            internal uint ModuleGroupPoll;

            /// <summary>
            /// Array of settings for each fuel channel
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal FimSettingsDefinition[] FimFuelSettings;

            /// <summary>
            /// Array of the extra fuel channel definitions
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal ChannelDefinition[] FuelChannel;
        }

        /// <summary>
        /// Structure defining FIM Specific settings
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 6)]
        public struct FimSettingsDefinition
        {
            /// <summary>
            /// Format in which data is sent in CAN message
            /// </summary>
            internal byte DataFormat;

            /// <summary>
            /// Data type of this channel - see FimDataType
            /// </summary>
            internal byte DataType;

            /// <summary>
            /// Pulses per revolution for this format
            /// </summary>
            internal ushort PulsesPerRevolution;

            /// <summary>
            /// Wheel diameter for speed calibration
            /// </summary>
            internal ushort WheelDiameter;
        }

        /// <summary>
        /// Vbox module CAN settings for Broad cast and Can reset condition
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 19)]
        internal struct VBoxCanSettingsDefinition
        {
            /// <summary>
            /// The mode
            /// </summary>
            internal byte Mode;       
            
            /// <summary>
            /// The baud
            /// </summary>
            internal ushort Baud;     
            
            /// <summary>
            /// The transmit count
            /// </summary>
            internal byte TxCount;
            
            /// <summary>
            /// The timer
            /// </summary>
            internal ushort Timer;
            
            /// <summary>
            /// The log rate
            /// </summary>
            internal byte LogRate;
            
            /// <summary>
            /// The conversion identifier
            /// </summary>
            internal uint ConversionIdentifier;
            
            /// <summary>
            /// The extended idents
            /// </summary>
            internal byte ExtendedIdents;

            /// <summary>
            /// The brake trigger identifier
            /// </summary>
            internal uint BrakeTriggerIdentifier;

            /// <summary>
            /// The brake trigger byte
            /// </summary>
            internal byte BrakeTriggerByte;

            /// <summary>
            /// The brake trigger bit
            /// </summary>
            internal byte BrakeTriggerBit;

            /// <summary>
            /// The brake trigger polarity
            /// </summary>
            internal byte BrakeTriggerPolarity;
            
        }
    }
}
