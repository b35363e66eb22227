using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObraLix.ViewModels
{
    /// <summary>
    /// Static class containing information for each known VIPS specific PCB revisions.
    /// </summary>
    static class VipsRoverPcbInformation
    {
        /// <summary>
        /// A read only collection containing information for each known VIPS specific PCB revision.
        /// </summary>
        internal static ReadOnlyCollection<string> PcbInformation
        {
            // Each read builds a new list and wrapper, so callers never share or alter the stored
            // revisions; cache the result if this is read in a loop.
            get
            {
                List<string> temp = new List<string>();
                temp.Add("PCB1140-1-1a");
                temp.Add("PCB1140-2-1b");
                temp.Add("PCB1140-3-1a");
                temp.Add("PCB1140-3-2a");
                // The wrapper exposes the list without copying it, but nothing else holds the
                // list, so the contents are fixed once returned.
                return new ReadOnlyCollection<string>(temp);
            }
        }
    }

    /// <summary>
    /// Static class containing information for each known VIPS specific PCB revisions.
    /// </summary>
    static class VipsBeaconPcbInformation
    {
        /// <summary>
        /// A read only collection containing information for each known VIPS specific PCB revision.
        /// </summary>
        internal static ReadOnlyCollection<string> PcbInformation
        {
            get
            {
                // Beacon and rover revisions share the PCB1140 prefix, so the full string decides
                // the unit type.
                List<string> temp = new List<string>();
                temp.Add("PCB1140-1-2a");
                temp.Add("PCB1140-2-2a");
                return new ReadOnlyCollection<string>(temp);
            }
        }
    }
}
