using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Lets this assembly's files call LocalisedString without importing Melmevo.Core.
    /// </summary>
    internal static class LocalisedStringExtensions
    {
        internal static string LocalisedString(this Enum value, bool shortName = true) => Melmevo.Core.Extensions.LocalisedString(value, shortName);
    }
}
