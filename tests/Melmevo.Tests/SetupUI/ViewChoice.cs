using System.Linq;
using Melmevo.Core;

namespace Melmevo.Tests.SetupUI
{
    /// <summary>
    /// The view ModuleSetup shows for a unit. Its GetView runs on the WPF Application's
    /// dispatcher, which the tests do not have, so its rule is taken here: a view exported for the
    /// unit's type and sub type, else one exported for the unit type and the catalogue's default
    /// sub type of it.
    /// </summary>
    internal static class ViewChoice
    {
        /// <summary>The module code that stands for any sub type of its unit type.</summary>
        private const byte AnySubType = 0xAA;

        /// <summary>
        /// Whether a view exported for the given codes (unit type in the high byte, sub type in the
        /// low) is found for a unit that a module exported under the given code is made for; a
        /// module exported for any sub type is made for a unit of any sub type.
        /// </summary>
        internal static bool IsFound(short[] view, short moduleCode)
        {
            byte unitType = (byte)(moduleCode >> 8);
            var defaultCode = (short)(unitType << 8 | Modules.List.First(m => m.UnitType == unitType).DefaultSubType.Value);
            return view.Contains(defaultCode) || ((byte)moduleCode != AnySubType && view.Contains(moduleCode));
        }
    }
}
