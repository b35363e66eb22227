using System;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>
        /// Whether the item is the one the user sees under this name (its description, as the
        /// settings' channel lists show it); case is not compared.
        /// </summary>
        public static bool MatchesUserVisibleName(this IChannelDropDownItem item, string userVisibleName)
        {
            return item != null && userVisibleName != null && string.Equals(item.Description, userVisibleName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
