using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An external CAN module as the unit lists it in its settings memory: serial number, unit
    /// type (high byte of the module's type code) and seven extra bytes (firmware version major,
    /// minor, build high and low byte, a spare byte, the type code's low byte, and the status).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanModulesDefinition
    {
        public int SerialNumber;

        public byte UnitType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] ExtraInformation;
    }

    /// <summary>
    /// One logged channel of an external CAN module as the unit stores it: the channel's name and
    /// units, the module's serial number (0 or -1: an empty entry), the channel number within the
    /// module, the data type of its value and the entry's status.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanModuleConfigurationDefinition
    {
        public StringElevenBytes Name;

        public StringTenBytes Units;

        public int SerialNumber;

        public byte ChannelNumber;

        public byte DataType;

        public byte Status;
    }

    /// <summary>
    /// The parts of a CAN module channel's configuration that are read or written with one
    /// request. The sections are handled in declaration order, Name and Units first (the combined
    /// NameUnitsExtraInfo write uses the name and units read before it). The unit's section numbers
    /// are not in the tree: they are numbered here in that order, so that NameUnitsExtraInfo is 5,
    /// the section written on every channel write.
    /// </summary>
    public enum CanModuleConfigBits
    {
        Name = 0,
        Units = 1,
        Scale = 2,
        ExtraInformation = 3,
        ExtraInformationNonVolatile = 4,
        NameUnitsExtraInfo = 5,
        GroupPollIdentifier = 6,
        ModuleSpecificData = 7,
        HandshakeModeAndAllowWrite = 8,
        ModuleIdentification = 9,
        Diagnostic = 10,
        ModuleBits = 11,
        Channel = 12,
        Pad = 13,
    }
}
