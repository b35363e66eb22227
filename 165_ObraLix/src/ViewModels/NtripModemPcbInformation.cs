/*
 * Supplies the eighteen PCB identifier strings for NTRIP modem units, in the listed order. Every
 * read of PcbInformation builds a new list and returns it wrapped in a ReadOnlyCollection, so no
 * caller shares or can change another caller's copy.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObraLix.ViewModels
{
    internal static class NtripModemPcbInformation
    {
        internal static ReadOnlyCollection<string> PcbInformation
        {
            get
            {
                return new ReadOnlyCollection<string>(
                    new List<string>
                    {
                        "PCB1156-2-1a",
                        "PCB1156-2-2a",
                        "PCB1156-2-3a",

                        "PCB1156-2-2d",
                        "PCB1156-2-2e",
                        "PCB1156-2-2f",

                        "PCB1213-1-1c",
                        "PCB1213-1-1d",

                        "PCB1156-2-2g",
                        "PCB1156-2-2h",
                        "PCB1156-2-2i",

                        "PCB1156-2-2j",
                        "PCB1156-2-2k",

                        "PCB1213-1-1e",
                        "PCB1213-1-1f",
                        "PCB1213-1-1g",
                        "PCB1213-1-1h",
                        "PCB1213-1-1i"
                    });
            }
        }
    }
}
