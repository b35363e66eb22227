/*
 * Extension helpers for comparing laps. AlignLapChannelWithReference matches each located
 * reference sample to a nearby compare sample through FindClosestPoint and DistanceTo, and reads
 * one channel from each match. AllResults flattens grouped result rows, and ToColor rebuilds a
 * colour from a brush's hex text.
 */
namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Media;
    using DataSource;
    using Geodetics;
    using PluginBase;
    using PluginBase.MultipleRunsTest;
    using SessionManager;

    internal static class LapTimingPluginExtensions
    {
        public static List<double?> AlignLapChannelWithReference(this List<GNSSGroupChannelsRecord> compareSamples, List<GNSSGroupChannelsRecord> referenceSamples, MelmevoChannel melmevoChannel, LapTimingPluginViewModel plugin, SessionBase session)
        {
            var referenceLocations = referenceSamples.Select(s => s.GetLocation(session)).ToList();
            var compareLocations = compareSamples.Select(s => s.GetLocation(session)).ToList();
            // Holds one entry per reference sample that has a location, so the returned list can
            // be shorter than referenceSamples.
            var indices = new List<(double distance, int index)>();
            // Carries each match into the next search, so a later match must lie within 19 indices
            // of the one before. For example, after index 50, only indices 31 to 69 are accepted.
            int lastIndex = 0;
            foreach (var location in referenceLocations)
            {
                if (location != null)
                {
                    var v = location.Value.FindClosestPoint(compareLocations, lastIndex);
                    lastIndex = v.index;
                    indices.Add(v);
                }
            }

            // A failed search yields index 0, so that reference point reads the first compare
            // sample's value.
            return indices.Select(s => compareSamples[s.index].GetChannelValueFromAnyGroup(melmevoChannel, plugin, false)).ToList();
        }

        public static (double distance, int index) FindClosestPoint(this Geodetics.Geodetic location, List<Geodetics.Geodetic?> compareLocations, int previousIndex)
        {
            // Among the 20 nearest compare points, the first within 19 indices of the previous
            // match wins; if none qualifies, the default (0, 0) is returned, pointing back at the
            // first sample. Compare locations with no value are skipped.
            return compareLocations.Select((l, i) => (loc: l, idx: i)).Where(p => p.loc.HasValue).Select(p => (distance: location.DistanceTo(p.loc.Value), index: p.idx)).OrderBy(k => k.distance).Take(20).FirstOrDefault(k => System.Math.Abs(previousIndex - k.index) < 20);
        }


        public static IEnumerable<LapTimingRunResult> AllResults(this System.Collections.ObjectModel.ObservableCollection<ResultGridAreaViewModel<LapTimingRunResult, LapTimingLineResult>> results)
        {
            return results.SelectMany(g => g.Results.Where(r => !r.IsAggregateRow));
        }

        /// <summary>
        /// Plain Euclidean distance in degrees, with latitude and longitude weighted equally; it
        /// serves only to rank candidates, not to measure ground distance.
        /// </summary>
        internal static double DistanceTo(this Geodetics.Geodetic a, Geodetics.Geodetic b)
        {
            var deltaLat = System.Math.Abs(a.Latitude - b.Latitude);
            var deltaLon = System.Math.Abs(a.Longitude - b.Longitude);
            return System.Math.Sqrt((deltaLat * deltaLat) + (deltaLon * deltaLon));
        }

        public static Color ToColor(this Brush brush)
        {
            // Expects text of the form "#AARRGGBB", as a solid colour brush gives; any other form
            // throws in Substring or byte.Parse. For example, "#FF00FF00" yields a=255, r=0,
            // g=255, b=0.
            var o = brush.ToString();
            byte a = byte.Parse(o.Substring(1, 2), NumberStyles.HexNumber);
            byte r = byte.Parse(o.Substring(3, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(o.Substring(5, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(o.Substring(7, 2), NumberStyles.HexNumber);
            
            return Color.FromArgb(a, r, g, b);
        }
    }
}
