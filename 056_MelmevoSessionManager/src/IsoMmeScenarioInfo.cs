/*
 * Holds one catalog entry: its code, its category, and the type, subtype and target strings
 * allowed for it.
 */
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    public class IsoMmeScenarioInfo
    {
        public string Code { get; set; }
        public IsoMmeScenarioCategory Category { get; set; }
        public IReadOnlyList<string> AllowedTypes { get; set; }
        public IReadOnlyList<string> AllowedSubtypes { get; set; }
        public IReadOnlyList<string> AllowedTargets { get; set; }
    }
}
