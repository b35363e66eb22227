using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Core
{
    /// <summary>
    /// A kind of module that connects to a logger, known by its unit type.
    /// </summary>
    public class ModuleDefinition
    {
        public ModuleDefinition(byte unitType, string melmevoName, string userFriendlyName, Dictionary<byte, string> subTypes = null)
        {
            UnitType = unitType;
            MelmevoName = melmevoName;
            UserFriendlyName = userFriendlyName;
            SubTypes = subTypes?.Select(c => new SubTypeDefinition(c.Key, c.Value)).ToList();
        }

        public ModuleDefinition(byte unitType, string melmevoName, string userFriendlyName, int sizeOfEeprom, ModuleFunctions moduleFunctions, byte? defaultSubType, Dictionary<byte, string> subTypes = null)
            : this(unitType, melmevoName, userFriendlyName, subTypes)
        {
            SizeOfEeprom = sizeOfEeprom;
            ModuleFunctions = moduleFunctions;
            DefaultSubType = defaultSubType;
        }

        public byte UnitType { get; }

        public string MelmevoName { get; }

        public string UserFriendlyName { get; }

        /// <summary>The module's sub-types with their names; null when it has none.</summary>
        public List<SubTypeDefinition> SubTypes { get; }

        /// <summary>Bytes of settings memory (EEPROM) read from the unit when it connects; 0 when it has none to read.</summary>
        public int SizeOfEeprom { get; }

        /// <summary>
        /// The sub-types whose module's settings image is of another size than <see cref="SizeOfEeprom"/>
        /// (that of the default sub-type's module), with that size; null when the unit type has one size.
        /// </summary>
        public Dictionary<byte, int> SizesOfEepromBySubType { get; set; }

        /// <summary>Bytes of settings memory read from a unit of the sub-type: its module's image size.</summary>
        public int GetSizeOfEeprom(byte subType) =>
            SizesOfEepromBySubType != null && SizesOfEepromBySubType.TryGetValue(subType, out int size) ? size : SizeOfEeprom;

        /// <summary>The <see cref="Core.ModuleFunctions"/> flags of the module.</summary>
        public ModuleFunctions ModuleFunctions { get; }

        /// <summary>The sub-type whose module is used when none is exported for the unit's own sub-type.</summary>
        public byte? DefaultSubType { get; }

        /// <summary>The processor the module's firmware runs on; an upgrade file's image is laid out for it.</summary>
        public Processor Processor { get; set; }

        /// <summary>The baud rate the module's serial port runs at when it is switched on.</summary>
        public int DefaultBaudRate { get; set; } = Modules.DefaultBaudRate;

        /// <summary>The name of the sub-type, or null when it is not known.</summary>
        public string GetDescription(byte subType) => SubTypes?.Find(c => c.Value == subType)?.Description;
    }
}
