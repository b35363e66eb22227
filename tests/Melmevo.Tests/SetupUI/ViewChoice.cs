using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melmevo.Core;
using Melmevo.VBox.Setup;

namespace Melmevo.Tests.SetupUI
{
    /// <summary>
    /// The view ModuleSetup shows for a module. Its GetView runs on the WPF Application's
    /// dispatcher, which the tests do not have, so its rule is taken here: a view exported for the
    /// module's unit type and the unit's sub type, else one exported for the unit type and the
    /// catalogue's default sub type of it.
    /// </summary>
    internal static class ViewChoice
    {
        /// <summary>
        /// The unit type codes (unit type in the high byte, sub type in the low) under which the
        /// view of a unit of each unit type the module is exported for is found whatever its sub
        /// type: the unit type with the catalogue's default sub type.
        /// </summary>
        internal static IEnumerable<short> ForAnySubType(Type module) =>
            module.GetCustomAttribute<MelmevoModuleAttribute>().UnitType
                  .Select(code => (byte)(code >> 8))
                  .Select(unitType => (short)(unitType << 8 | Modules.List.First(m => m.UnitType == unitType).DefaultSubType.Value));
    }
}
