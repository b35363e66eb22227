using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melmevo.Kinematics;

namespace Melmevo.SatGen.Core
{
    public partial class TrajectoryService
    {
        /// <summary>The number of positions handed to the chunk callback at a time.</summary>
        private const int RoutePositionsChunkSize = 4096;

        /// <summary>
        /// The positions along the scenario's trajectory, one every interval [s] from 0 to the trajectory's
        /// duration (the last at the duration itself). An imported trajectory is read from its samples; else the
        /// positions come from the route, in chunks that are handed to the callback as they are made. A cancelled
        /// request stops between chunks and returns what was made.
        /// </summary>
        public IEnumerable<PositionAlongRoute> GetRoutePositions(Scenario scenario, Route route, RoutePositionsUpdatingCallBack chunkCallback, object filter, double interval, CancellationTokenSource cancellation)
        {
            if (scenario.ImportedTrajectoryData is { Samples.Count: > 0 } imported)
            {
                return GetPositionsAlongRouteFromSampledData(imported);
            }

            var duration = GetTrajectoryDuration().TotalSeconds;
            var times = new List<double>();
            var time = 0d;
            while (time < duration)
            {
                times.Add(time);
                time += interval;
            }

            times.Add(duration);

            var positions = new List<PositionAlongRoute>(times.Count);
            for (var start = 0; start < times.Count; start += RoutePositionsChunkSize)
            {
                if (cancellation?.IsCancellationRequested == true)
                {
                    break;
                }

                var chunk = GetPositionsAlongRoute(times.Skip(start).Take(RoutePositionsChunkSize).ToArray(), route).ToList();
                positions.AddRange(chunk);
                chunkCallback?.Invoke(chunk);
            }

            return positions;
        }
    }
}
