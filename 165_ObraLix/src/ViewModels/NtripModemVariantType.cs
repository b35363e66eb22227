using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObraLix.ViewModels
{
    /// <summary>
    /// Represents the various ntrip modem variant types (inlcuding "None").
    /// </summary>
    internal static class NtripModemVariantType
    {
        /// <summary>
        /// Gets the list of modem variants.
        /// </summary>
        internal static ReadOnlyCollection<string> ModemVariant => new ReadOnlyCollection<string>(new List<string>
        {
            "None",
            "QUECTEL BG96",
            "Quectel EG21",
        });
    }
}
