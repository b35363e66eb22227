/*
 * Describes a racing circuit by name, length in the same units the caller passes, split points,
 * country and an optional preview image. It is also its own equality comparer, so two instances
 * match when their name and country match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media;
using Melmevo.DataSource;

namespace Melmevo.TrackDatabaseControls
{
    [DebuggerDisplay("{Name}")]
    public class Circuit : IEqualityComparer<Circuit>
    {
        public string Name { get; }
        public int Length { get; }
        public List<SplitPoint> Splits { get; }
        public ImageSource Preview { get; set; }
        public string Country { get; }

        public Circuit(string name, int length, List<SplitPoint> splits = null, string country = null, ImageSource preview = null)
        {
            Name = name;
            Length = length;
            // The splits are copied into a new list, so later changes to the caller's list do not
            // reach this circuit. A null argument gives an empty list.
            Splits = splits == null ? new List<SplitPoint>() : new List<SplitPoint>(splits);
            Country = country;
            Preview = preview;
        }

        public bool Equals(Circuit y)
        {
            return Equals(this, y);
        }

        public bool Equals(Circuit x, Circuit y)
        {
            // Length, Splits and Preview play no part in equality, so circuits that differ only in
            // those count as equal.
            return string.Equals(x.Name, y.Name) && string.Equals(x.Country, y.Country);
        }

        public int GetHashCode(Circuit obj)
        {
            unchecked
            {
                // A null Name or Country adds 0 to the hash. In the unchecked block, overflow from
                // the multiply by 397 wraps instead of throwing.
                return ((obj.Name?.GetHashCode() ?? 0) * 397) ^ (obj.Country?.GetHashCode() ?? 0);
            }
        }
    }
}
