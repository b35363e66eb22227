/*
 * Builds per-lane working data from a list of lanes. PopulateDepartures returns a list aligned by
 * index with the input, holding cornerCount departure entries for each lane that has a definition
 * and an empty list otherwise. GetEntrancePoints takes the first and last point of every ready
 * lane and returns the two endpoints lying farthest from their nearest neighbouring endpoint, each
 * with its lane's reference and id.
 */
using Melmevo.Geodetics;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Libraries.Adas.Extensions
{
    public static class LaneExtensions
    {
        public static List<List<LaneDeparture>> PopulateDepartures(this List<Lane> lanes, int cornerCount)
        {
            List<List<LaneDeparture>> departures = lanes.Select(l => new List<LaneDeparture>()).ToList();
            // Only its length matters: the zero entries are never read, so selecting over it
            // repeats the same departure construction cornerCount times.
            int[] corners = new int[cornerCount];
            foreach (var (lane, i) in lanes.Select((l, i) => (l, i)).Where(x => x.l.Definition != null))
            {
                departures[i].AddRange(corners.Select(c =>
                    new LaneDeparture(
                            lane.Definition.Reference.ToNewGeodetic().Value,
                            new System.Collections.ObjectModel.ReadOnlyCollection<LocalTangentPlane>(lane.Definition.Data.Select(d => d.ToNewLocalTangentPlane()).ToList()),
                            type: LaneType.Lane
                        )
                    )
                );
            }
            return departures;
        }

        public static List<(Geodetic, LocalTangentPlane, string)> GetEntrancePoints(this List<Lane> lanes)
        {
            List<(Geodetic, LocalTangentPlane, string)> entrances = new List<(Geodetic, LocalTangentPlane, string)>();
            List<(Geodetic, LocalTangentPlane, int, string)> work = new List<(Geodetic, LocalTangentPlane, int, string)>();
            foreach (var (lane, i) in lanes.Select((l, i) => (l, i)))
            {
                if (lane != null && lane.Ready)
                {
                    // Each endpoint gets a unique tag, i*2 for the start and i*2+1 for the end, so
                    // the distance step skips comparing a point with itself but still compares it
                    // with the other end of its own lane.
                    work.Add((lane.Definition.Reference.ToNewGeodetic().Value, lane.Definition.Data.First().ToNewLocalTangentPlane(), i * 2, lane.Id));
                    work.Add((lane.Definition.Reference.ToNewGeodetic().Value, lane.Definition.Data.Last().ToNewLocalTangentPlane(), (i * 2) + 1, lane.Id));
                }
            }

            // For each endpoint, the smallest horizontal distance to any other endpoint: the outer
            // reference is moved into the inner reference's NED frame and offset by the outer
            // local point, so both points share one frame. With no ready lanes this is empty.
            var minDistances = work.Select(outer => work.Where(x => x.Item3 != outer.Item3).Select(inner =>
            {
                Ecef innerEcef = inner.Item1.ToEcefEGM96();
                return outer.Item1.ToEcefEGM96().ToNed(ref inner.Item1, ref innerEcef).Add(outer.Item2).Distance2DFrom(ref inner.Item2);
            }).Min()).ToList();
            // Keeps the two endpoints whose nearest neighbour is farthest away; for two lanes
            // joined end to end, the two free outer ends win over the joined pair, whose distance
            // is near zero. Fewer than two come back if fewer exist.
            entrances.AddRange(minDistances
                .Select((v, i) => (Value: v, index: i))
                .OrderByDescending(z => z.Value)
                .Take(2)
                .Select(x => x.index)
                .Select(p => (work[p].Item1, work[p].Item2, work[p].Item4)));

            return entrances;
        }
    }
}
