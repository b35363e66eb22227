using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melmevo.Core
{
    /// <summary>
    /// The module kinds the programs know. The maker's catalogue of modules is not part of these
    /// sources, so the list starts empty and holds what a program adds.
    /// </summary>
    public static class Modules
    {
        private static readonly List<ModuleDefinition> modules = new List<ModuleDefinition>();

        public static ReadOnlyCollection<ModuleDefinition> List { get; } = modules.AsReadOnly();

        public static void Add(ModuleDefinition module) => modules.Add(module);

        /// <summary>
        /// The name of the unit type: its sub-type's name when that is known, else the module's;
        /// null for a unit type not in the list.
        /// </summary>
        public static string GetDescription(byte unitType, byte? subType)
        {
            var module = modules.Find(c => c.UnitType == unitType);
            return (subType.HasValue ? module?.GetDescription(subType.Value) : null) ?? module?.UserFriendlyName;
        }
    }
}
