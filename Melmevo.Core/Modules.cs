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
    }
}
