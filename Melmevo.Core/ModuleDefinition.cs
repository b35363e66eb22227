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
            SubTypes = subTypes?.Select(c => new ModuleSubType(c.Key, c.Value)).ToList();
        }

        public byte UnitType { get; }

        public string MelmevoName { get; }

        public string UserFriendlyName { get; }

        /// <summary>The module's sub-types with their names; null when it has none.</summary>
        public List<ModuleSubType> SubTypes { get; }

        /// <summary>The name of the sub-type, or null when it is not known.</summary>
        public string GetDescription(byte subType) => SubTypes?.Find(c => c.Value == subType)?.Description;
    }
}
