/*
 * Supplies the two PCB identifier strings for audible sensor units, building a new list on each
 * read and returning it wrapped read-only so callers can't change it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObraLix.ViewModels
{
    internal static class VboxAdasAudibleSensorPcbInformation
    {
        internal static ReadOnlyCollection<string> PcbInformation
        {
            get
            {
                return new ReadOnlyCollection<string>(
                    new List<string>                    
                    {
                        "PCB1258-1-1",
                        "PCB1258-2-1"
                    });
            }
        }
    }
}
