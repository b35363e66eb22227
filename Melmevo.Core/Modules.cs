using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Melmevo.Core
{
    /// <summary>
    /// The module kinds the programs know: the units that the set-up modules export, with the
    /// unit type numbers of their exports. A module definition file, when one is given, replaces
    /// the list.
    /// </summary>
    public static class Modules
    {
        /// <summary>
        /// Bytes of settings memory read when a unit connects, where the list gives no size: the
        /// 4 KB that every unit holds (a VBOX 3i with later firmware reads the rest itself). The
        /// other sizes are those of the unit's module's settings image (its GetEepromSize), which
        /// the module keeps as the original that it compares its changes with; where the modules of
        /// a unit type's sub-types differ in size (the VBOX IMU's 4097 bytes and IMU04's 4096 of
        /// type 0x17), the size of the module chosen for the sub-type.
        /// </summary>
        public const int DefaultSizeOfEeprom = 4096;

        /// <summary>
        /// The serial baud rate of a unit that its module definition does not give: the rate the
        /// serial ports start at (115200).
        /// </summary>
        public const int DefaultBaudRate = 115200;

        private const byte AnySubType = 0xAA;

        // The default sub type of the units whose set-up views are exported for sub type 0xFF (069
        // and 072): ModuleSetup's GetView falls back on it, so that a unit of any sub type gets the view.
        private const byte ViewSubType = 0xFF;

        private static readonly List<ModuleDefinition> modules = new List<ModuleDefinition>
        {
            Unit(0x02, "VBoxII", "VBOX II", ModuleFunctions.Gps, (byte)'0', 4160),
            Unit(0x04, "ADC02", "ADC02", ModuleFunctions.None, AnySubType, 1168),
            Unit(0x05, "TC8", "TC8", ModuleFunctions.None, AnySubType, 1168),
            Unit(0x0E, "GPS", "GPS module", ModuleFunctions.Gps, AnySubType, 3328),
            Unit(0x0F, "ADC03", "ADC03", ModuleFunctions.None, (byte)'0', 864),
            Unit(0x13, "FIM", "FIM", ModuleFunctions.None, AnySubType, 630),
            Unit(0x16, "VBox3", "VBOX III", ModuleFunctions.Gps, AnySubType, 4224),
            new ModuleDefinition((byte)UnitType.Imu04, "IMU04", "IMU04", 4097, ModuleFunctions.IMU, (byte)'0') { SizesOfEepromBySubType = new Dictionary<byte, int> { [(byte)'4'] = 4096 } },
            Unit(0x18, "VBox3", "VBOX III", ModuleFunctions.Gps, AnySubType, 4224),
            Unit(0x19, "IMU", "IMU", ModuleFunctions.IMU, AnySubType, 4097),
            Unit(0x20, "FIM", "FIM", ModuleFunctions.None, AnySubType, 630),
            Unit(0x23, "CAN02", "CAN02", ModuleFunctions.None, (byte)'0'),
            Unit(0x26, "DAC02", "DAC02", ModuleFunctions.None, (byte)'0', 2653),
            Unit(0x27, "VBoxII_SX_SL", "VBOX II SX", ModuleFunctions.Gps, (byte)'0', 4160),
            Unit(0x28, "MIM01", "MIM01", ModuleFunctions.None, AnySubType, 4094),
            Unit(0x29, "VBoxII_SX_SL", "VBOX II SL", ModuleFunctions.Gps, (byte)'0', 4160),
            Unit(0x30, "VBoxII_SX_SL", "VBOX II SX", ModuleFunctions.Gps, (byte)'0', 4160),
            Unit(0x3A, "VBoxII_SX_SL", "VBOX II SX", ModuleFunctions.Gps, (byte)'0'),
            Unit((byte)UnitType.VBOX3i, "VBox3i", "VBOX 3i", ModuleFunctions.Gps, (byte)'0'),
            Unit(0x3D, "GPS", "GPS module", ModuleFunctions.Gps, ViewSubType, 4160),
            Unit(0x3E, "VBoxII_SX_SL", "VBOX II SL", ModuleFunctions.Gps, (byte)'0', 4160),
            Unit(0x40, "GPS", "GPS module", ModuleFunctions.Gps, ViewSubType, 4160),
            Unit(0x41, "GPS", "GPS module", ModuleFunctions.Gps, ViewSubType, 4160),
            Unit(0x42, "GPS", "GPS module", ModuleFunctions.Gps, ViewSubType, 4160),
            Unit(0x49, "VBox05_100HzSpeedSensor", "Speed sensor 5-100 Hz", ModuleFunctions.Gps, ViewSubType),
            Unit(0x53, "VBox05_100HzSpeedSensor", "Speed sensor 5-100 Hz", ModuleFunctions.Gps, ViewSubType),
            Unit(0x55, "IMU", "IMU", ModuleFunctions.IMU, AnySubType, 4097),
            Unit(0x5D, "GalviVan_Japan", "GalviVan", ModuleFunctions.Gps, 0x00, 16384),
            Unit((byte)UnitType.VBOX4, "VBox4", "VBOX 4", ModuleFunctions.Gps, (byte)'a', 8192),
        };

        private static string moduleDefinitionXmlFile;

        public static ReadOnlyCollection<ModuleDefinition> List { get; } = modules.AsReadOnly();

        public static void Add(ModuleDefinition module) => modules.Add(module);

        /// <summary>
        /// A module definition file: each <c>Module</c> element gives UnitType, MelmevoName,
        /// UserFriendlyName, SizeOfEeprom, ModuleFunctions and DefaultSubType as attributes, and
        /// Processor and DefaultBaudRate where they are known. Setting
        /// the name of an existing file replaces the list with the file's modules.
        /// </summary>
        public static string ModuleDefinitionXMLFile
        {
            get => moduleDefinitionXmlFile;
            set
            {
                moduleDefinitionXmlFile = value;
                if (File.Exists(value))
                {
                    var loaded = XDocument.Load(value).Descendants("Module").Select(m => new ModuleDefinition(
                        (byte)(int)m.Attribute("UnitType"),
                        (string)m.Attribute("MelmevoName"),
                        (string)m.Attribute("UserFriendlyName"),
                        (int?)m.Attribute("SizeOfEeprom") ?? DefaultSizeOfEeprom,
                        (ModuleFunctions)((int?)m.Attribute("ModuleFunctions") ?? 0),
                        (byte?)(int?)m.Attribute("DefaultSubType"))
                    {
                        Processor = Enum.TryParse((string)m.Attribute("Processor"), out Processor processor) ? processor : Processor.Unknown,
                        DefaultBaudRate = (int?)m.Attribute("DefaultBaudRate") ?? DefaultBaudRate,
                    }).ToList();
                    modules.Clear();
                    modules.AddRange(loaded);
                }
            }
        }

        /// <summary>
        /// The name of the unit type: its sub-type's name when that is known, else the module's;
        /// null for a unit type not in the list.
        /// </summary>
        public static string GetDescription(byte unitType, byte? subType)
        {
            var module = modules.Find(c => c.UnitType == unitType);
            return (subType.HasValue ? module?.GetDescription(subType.Value) : null) ?? module?.UserFriendlyName;
        }

        private static ModuleDefinition Unit(byte unitType, string melmevoName, string userFriendlyName, ModuleFunctions functions, byte defaultSubType, int sizeOfEeprom = DefaultSizeOfEeprom) =>
            new ModuleDefinition(unitType, melmevoName, userFriendlyName, sizeOfEeprom, functions, defaultSubType);
    }
}
