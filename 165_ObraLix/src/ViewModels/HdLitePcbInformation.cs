/*
 * Supplies the two PCB identifier strings for HdLite units, building a fresh list on every read
 * and wrapping it read-only so callers can't change it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObraLix.ViewModels
{
    internal static class HdLitePcbInformation
    {
        internal static ReadOnlyCollection<string> PcbInformation
        {
            get
            {
                List<string> information = new List<string>();
                information.Add("PCB1151-3-1 a");
                information.Add("PCB1151-3-1 b");

                return new ReadOnlyCollection<string>(information);
            }
        }
    }
}
