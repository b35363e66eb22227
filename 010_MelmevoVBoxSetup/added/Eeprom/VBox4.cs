// The VBOX 4 EEPROM layout: its definition is not in the sources, so the record holds the fields
// that the data file routines and the session manager read, in the order they read them; it does
// not place them at the unit's addresses.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    public partial class VBox4
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class EepromDefinition
        {
            public ByteSwapped.Int32 SerialNumber;
            public LoggerSettings_t LoggerSettings;
            public DantConfig_t DantConfig;
            public ImuIntegrationSettings_t ImuIntegrationSettings;
            public GnssSettings_t GnssSettings;
            public ADAS_EEprom_t AdasSettings;
            public ByteSwapped.UInt16 EepromLayout;
            public CanFdSettings_t CanFdSettings;
            public EthernetSettings_t EthernetSettings;

            public override string ToString() => Helper.GetObjectAsString(this);
        }

        /// <summary>
        /// The names of the two CAN FD buses (32 ASCII bytes each).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CanFdSettings_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private byte[] canFd1BusName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private byte[] canFd2BusName;

            public string CanFd1BusName => Melmevo.Core.StructureFunctions.ByteArrayToString(canFd1BusName);

            public string CanFd2BusName => Melmevo.Core.StructureFunctions.ByteArrayToString(canFd2BusName);

            /// <summary>Each bus's enable, logging and termination flags.</summary>
            public CanFdBusSettingsMode_t CanFd1Settings;
            public CanFdBusSettingsMode_t CanFd2Settings;

            /// <summary>Each bus's arbitration and data rates in kbit/s (the set-up core's DefaultBaudRate values).</summary>
            public int CanFd1BaudRate;
            public int CanFd1DataRate;
            public int CanFd2BaudRate;
            public int CanFd2DataRate;

            /// <summary>
            /// A CAN FD bus's flags, one bit each in a 32-bit word (bit 0 enabled, bit 1 logging, bit 2
            /// termination; chosen, as the sources give no places).
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct CanFdBusSettingsMode_t
            {
                private uint flags;

                public bool IsEnabled { get => Get(0); set => Set(0, value); }

                public bool IsLoggingEnabled { get => Get(1); set => Set(1, value); }

                public bool IsTerminationEnabled { get => Get(2); set => Set(2, value); }

                private bool Get(int bit) => (flags & (1u << bit)) != 0;

                private void Set(int bit, bool value) => flags = value ? flags | (1u << bit) : flags & ~(1u << bit);
            }
        }

        /// <summary>
        /// Text of a VBOX 4 settings record, as for the other layouts.
        /// </summary>
        public class Helper
        {
            public static string GetObjectAsString(object o) => Melmevo.VBox.Setup.Helper.GetObjectAsString(o);
        }
    }
}

// The namespace of the firmware's structure headers that the layouts import.
namespace VBox4
{
}
