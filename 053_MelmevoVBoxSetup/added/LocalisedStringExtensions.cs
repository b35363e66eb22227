using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An enumeration value's localised description for the module files that do not import
    /// Melmevo.Core (the temperature units of the thermocouple channels).
    /// </summary>
    internal static class LocalisedStringExtensions
    {
        internal static string LocalisedString(this Enum value, bool shortName = true) => Melmevo.Core.Extensions.LocalisedString(value, shortName);
    }
}
