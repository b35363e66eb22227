/*
 * Supplies fixed, read-only lists of board identifier strings and device option labels, chosen by
 * device kind. GetPcbInformation picks one of four lists from a subtype's flag bit or its
 * description, while the other classes expose one fixed list per property. Every property getter
 * builds a new list on each access, so no state is shared between calls and the order of calls
 * does not matter. Within the longer lists, entries made of dashes sit between groups of
 * identifiers, so positions in a list do not map one-to-one onto identifiers.
 */
using Melmevo.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObraLix.ViewModels
{
    internal static class VipsPcbInformation
    {
        /// <summary>
        /// Picks a list by checking rules in a fixed order, so the bit test wins over any
        /// description match. For example, Value 130 (binary 10000010) has bit 7 set and returns
        /// the rover list, while Value 2 falls through to the description checks. Each description
        /// check is an ordinal, case-sensitive comparison against a resource string, so a
        /// description that differs only in case goes unmatched. A subtype matching no rule,
        /// including one with a null description, gets the beacon list.
        /// </summary>
        internal static ReadOnlyCollection<string> GetPcbInformation(SubTypeDefinition subType)
        {
            // Masks off bit 7 (value 128) alone, so any other bits in Value do not affect this
            // branch.
            if ((subType.Value & 128) == 128)
                return RoverPcbInforamtion;
            else if (string.Equals(subType.Description, Resources.VipsRadioBoard))
                return RadioBoardPcbInforamtion;
            else if (string.Equals(subType.Description, Resources.MicroBeacon))
                return MicroBeaconPcbInforamtion;
            else
                return BeaconPcbInforamtion;
        }

        /// <summary>
        /// Has 111 entries: three single identifiers, then four groups of 26 identifiers suffixed a
        /// to z. Four dash entries divide the groups.
        /// </summary>
        private static ReadOnlyCollection<string> RoverPcbInforamtion
        {
            // Each read allocates a fresh list. Callers that compare by reference will not see the
            // same instance twice.
            get => new ReadOnlyCollection<string>(new List<string>
            {
                    "PCB1140-1-1a",  "PCB1140-2-1b", "PCB1140-3-1a",
                    "-------------------",
                    "PCB1140-4-1a", "PCB1140-4-1b", "PCB1140-4-1c", "PCB1140-4-1d", "PCB1140-4-1e", "PCB1140-4-1f", "PCB1140-4-1g", "PCB1140-4-1h", "PCB1140-4-1i", "PCB1140-4-1j", "PCB1140-4-1k", "PCB1140-4-1l", "PCB1140-4-1m", "PCB1140-4-1n", "PCB1140-4-1o", "PCB1140-4-1p", "PCB1140-4-1q", "PCB1140-4-1r", "PCB1140-4-1s", "PCB1140-4-1t", "PCB1140-4-1u", "PCB1140-4-1v", "PCB1140-4-1w", "PCB1140-4-1x", "PCB1140-4-1y", "PCB1140-4-1z",
                    "-------------------",
                    "PCB1140-4-3a", "PCB1140-4-3b", "PCB1140-4-3c", "PCB1140-4-3d", "PCB1140-4-3e", "PCB1140-4-3f", "PCB1140-4-3g", "PCB1140-4-3h", "PCB1140-4-3i", "PCB1140-4-3j", "PCB1140-4-3k", "PCB1140-4-3l", "PCB1140-4-3m", "PCB1140-4-3n", "PCB1140-4-3o", "PCB1140-4-3p", "PCB1140-4-3q", "PCB1140-4-3r", "PCB1140-4-3s", "PCB1140-4-3t", "PCB1140-4-3u", "PCB1140-4-3v", "PCB1140-4-3w", "PCB1140-4-3x", "PCB1140-4-3y", "PCB1140-4-3z",
                    "-------------------",
                    "PCB1140-4-5a", "PCB1140-4-5b", "PCB1140-4-5c", "PCB1140-4-5d", "PCB1140-4-5e", "PCB1140-4-5f", "PCB1140-4-5g", "PCB1140-4-5h", "PCB1140-4-5i", "PCB1140-4-5j", "PCB1140-4-5k", "PCB1140-4-5l", "PCB1140-4-5m", "PCB1140-4-5n", "PCB1140-4-5o", "PCB1140-4-5p", "PCB1140-4-5q", "PCB1140-4-5r", "PCB1140-4-5s", "PCB1140-4-5t", "PCB1140-4-5u", "PCB1140-4-5v", "PCB1140-4-5w", "PCB1140-4-5x", "PCB1140-4-5y", "PCB1140-4-5z",
                    "-------------------",
                    "PCB1140-6-1a", "PCB1140-6-1b", "PCB1140-6-1c", "PCB1140-6-1d", "PCB1140-6-1e", "PCB1140-6-1f", "PCB1140-6-1g", "PCB1140-6-1h", "PCB1140-6-1i", "PCB1140-6-1j", "PCB1140-6-1k", "PCB1140-6-1l", "PCB1140-6-1m", "PCB1140-6-1n", "PCB1140-6-1o", "PCB1140-6-1p", "PCB1140-6-1q", "PCB1140-6-1r", "PCB1140-6-1s", "PCB1140-6-1t", "PCB1140-6-1u", "PCB1140-6-1v", "PCB1140-6-1w", "PCB1140-6-1x", "PCB1140-6-1y", "PCB1140-6-1z"
            });
        }

        /// <summary>
        /// Has 84 entries: three single identifiers, then three groups of 26 identifiers suffixed a
        /// to z, with three dash entries between them. The default in GetPcbInformation returns
        /// this list when no other rule matches.
        /// </summary>
        private static ReadOnlyCollection<string> BeaconPcbInforamtion
        {
            get => new ReadOnlyCollection<string>(new List<string>
            {
                    "PCB1140-1-2a", "PCB1140-2-2a", "PCB1140-3-2a",
                    "-------------------",
                    "PCB1140-4-2a", "PCB1140-4-2b", "PCB1140-4-2c", "PCB1140-4-2d", "PCB1140-4-2e", "PCB1140-4-2f", "PCB1140-4-2g", "PCB1140-4-2h", "PCB1140-4-2i", "PCB1140-4-2j", "PCB1140-4-2k", "PCB1140-4-2l", "PCB1140-4-2m", "PCB1140-4-2n", "PCB1140-4-2o", "PCB1140-4-2p", "PCB1140-4-2q", "PCB1140-4-2r", "PCB1140-4-2s", "PCB1140-4-2t", "PCB1140-4-2u", "PCB1140-4-2v", "PCB1140-4-2w", "PCB1140-4-2x", "PCB1140-4-2y", "PCB1140-4-2z",
                    "-------------------",
                    "PCB1140-5-2a", "PCB1140-5-2b", "PCB1140-5-2c", "PCB1140-5-2d", "PCB1140-5-2e", "PCB1140-5-2f", "PCB1140-5-2g", "PCB1140-5-2h", "PCB1140-5-2i", "PCB1140-5-2j", "PCB1140-5-2k", "PCB1140-5-2l", "PCB1140-5-2m", "PCB1140-5-2n", "PCB1140-5-2o", "PCB1140-5-2p", "PCB1140-5-2q", "PCB1140-5-2r", "PCB1140-5-2s", "PCB1140-5-2t", "PCB1140-5-2u", "PCB1140-5-2v", "PCB1140-5-2w", "PCB1140-5-2x", "PCB1140-5-2y", "PCB1140-5-2z",
                    "-------------------",
                    "PCB1140-6-2a", "PCB1140-6-2b", "PCB1140-6-2c", "PCB1140-6-2d", "PCB1140-6-2e", "PCB1140-6-2f", "PCB1140-6-2g", "PCB1140-6-2h", "PCB1140-6-2i", "PCB1140-6-2j", "PCB1140-6-2k", "PCB1140-6-2l", "PCB1140-6-2m", "PCB1140-6-2n", "PCB1140-6-2o", "PCB1140-6-2p", "PCB1140-6-2q", "PCB1140-6-2r", "PCB1140-6-2s", "PCB1140-6-2t", "PCB1140-6-2u", "PCB1140-6-2v", "PCB1140-6-2w", "PCB1140-6-2x", "PCB1140-6-2y", "PCB1140-6-2z"
            });
        }

        /// <summary>
        /// Has 53 entries: two groups of 26 identifiers suffixed a to z, with one dash entry
        /// between them.
        /// </summary>
        private static ReadOnlyCollection<string> RadioBoardPcbInforamtion
        {
            get => new ReadOnlyCollection<string>(new List<string>
            {
                    "PCB1179-1-1a", "PCB1179-1-1b", "PCB1179-1-1c", "PCB1179-1-1d", "PCB1179-1-1e", "PCB1179-1-1f", "PCB1179-1-1g", "PCB1179-1-1h", "PCB1179-1-1i", "PCB1179-1-1j", "PCB1179-1-1k", "PCB1179-1-1l", "PCB1179-1-1m", "PCB1179-1-1n", "PCB1179-1-1o", "PCB1179-1-1p", "PCB1179-1-1q", "PCB1179-1-1r", "PCB1179-1-1s", "PCB1179-1-1t", "PCB1179-1-1u", "PCB1179-1-1v", "PCB1179-1-1w", "PCB1179-1-1x", "PCB1179-1-1y", "PCB1179-1-1z",
                    "-------------------",
                    "PCB1204-1-1a", "PCB1204-1-1b", "PCB1204-1-1c", "PCB1204-1-1d", "PCB1204-1-1e", "PCB1204-1-1f", "PCB1204-1-1g", "PCB1204-1-1h", "PCB1204-1-1i", "PCB1204-1-1j", "PCB1204-1-1k", "PCB1204-1-1l", "PCB1204-1-1m", "PCB1204-1-1n", "PCB1204-1-1o", "PCB1204-1-1p", "PCB1204-1-1q", "PCB1204-1-1r", "PCB1204-1-1s", "PCB1204-1-1t", "PCB1204-1-1u", "PCB1204-1-1v", "PCB1204-1-1w", "PCB1204-1-1x", "PCB1204-1-1y", "PCB1204-1-1z"
            });
        }

        /// <summary>
        /// Has 26 entries in a single group with no dash entries.
        /// </summary>
        private static ReadOnlyCollection<string> MicroBeaconPcbInforamtion
        {
            get => new ReadOnlyCollection<string>(new List<string>
            {
                    "PCB1204-1-3a", "PCB1204-1-3b", "PCB1204-1-3c", "PCB1204-1-3d", "PCB1204-1-3e", "PCB1204-1-3f", "PCB1204-1-3g", "PCB1204-1-3h", "PCB1204-1-3i", "PCB1204-1-3j", "PCB1204-1-3k", "PCB1204-1-3l", "PCB1204-1-3m", "PCB1204-1-3n", "PCB1204-1-3o", "PCB1204-1-3p", "PCB1204-1-3q", "PCB1204-1-3r", "PCB1204-1-3s", "PCB1204-1-3t", "PCB1204-1-3u", "PCB1204-1-3v", "PCB1204-1-3w", "PCB1204-1-3x", "PCB1204-1-3y", "PCB1204-1-3z"
            });
        }
    }

    /// <summary>
    /// Holds a single list of ten identifiers, with no subtype selection.
    /// </summary>
    internal static class CanGatewayPcbInformation
    {
        internal static ReadOnlyCollection<string> PcbInformation
        {
            // Builds the list with one Add call per entry, so the returned order is the order of
            // the calls below.
            get
            {
                var result = new List<string>();

                // Sits alone at index 0, ahead of the run of identifiers that share the 2-1
                // prefix.
                result.Add("PCB1133-1-1b");

                // Indices 1 to 9 hold suffixes b to j. No entry with suffix a is added for this
                // prefix.
                result.Add("PCB1133-2-1b");
                result.Add("PCB1133-2-1c");
                result.Add("PCB1133-2-1d");
                result.Add("PCB1133-2-1e");
                result.Add("PCB1133-2-1f");
                result.Add("PCB1133-2-1g");
                result.Add("PCB1133-2-1h");
                result.Add("PCB1133-2-1i");
                result.Add("PCB1133-2-1j");

                // Wraps the list just built. Because the list is not kept anywhere, callers get no
                // handle to change it.
                return new ReadOnlyCollection<string>(result);
            }
        }
    }

    /// <summary>
    /// Holds a single list of four identifiers, with no subtype selection.
    /// </summary>
    internal static class CanHubPcbInformation
    {
        internal static ReadOnlyCollection<string> PcbInformation
        {
            get
            {
                var result = new List<string>();

                // Keeps entries in insertion order, so the first three are at indices 0 to 2 and
                // the last is at index 3.
                result.Add("PCB1084-2A-1");
                result.Add("PCB1084-3A-1");
                result.Add("PCB1084-4A-1");
                // Holds a trailing space, and any exact string comparison against this entry must
                // include it.
                result.Add("PCB1084-5-1 ");

                return new ReadOnlyCollection<string>(result);
            }
        }
    }

    /// <summary>
    /// Provides the option labels for two separate selections, each with "None" as its first entry.
    /// </summary>
    internal static class NtripVariantType
    {
        /// <summary>
        /// Has three entries, with "None" at index 0 followed by two modem names. The two names
        /// differ in capitalisation, and the text is returned exactly as written.
        /// </summary>
        internal static ReadOnlyCollection<string> ModemVariant
        {
            get
            {
                return new ReadOnlyCollection<string>(new List<string>
                {
                    "None",
                    "QUECTEL BG96",
                    "Quectel EG21"
                });
            }
        }

        /// <summary>
        /// Has four entries, with "None" at index 0 followed by three frequency labels in the order
        /// shown.
        /// </summary>
        internal static ReadOnlyCollection<string> RadioVariant
        {
            get
            {
                return new ReadOnlyCollection<string>(new List<string>
                {
                    "None",
                    "2.4 GHz",
                    "915 MHz",
                    "868 MHz"
                });
            }
        }
    }
}
