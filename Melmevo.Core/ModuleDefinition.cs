using System.Collections.Generic;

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
            SubTypes = subTypes;
        }

        public byte UnitType { get; }

        public string MelmevoName { get; }

        public string UserFriendlyName { get; }

        /// <summary>The names of the module's sub-types, by sub-type number; null when it has none.</summary>
        public Dictionary<byte, string> SubTypes { get; }

        /// <summary>The name of the sub-type, or null when it is not known.</summary>
        public string GetDescription(byte subType) => SubTypes != null && SubTypes.TryGetValue(subType, out var name) ? name : null;
    }
}
