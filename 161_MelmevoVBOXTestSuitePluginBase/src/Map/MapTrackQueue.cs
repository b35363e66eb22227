/*
 * Hands batches of live track points from any thread to a map view model through a background loop
 * that the constructor starts. Every 50 ms, while the parent is active, the loop drains the queue
 * and each batch replaces TrackingPoints, so only the newest batch remains. Batches wait in the
 * queue while the parent is inactive. Dispose ends the loop at its next check.
 */
using Melmevo.WPF.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public class MapTrackQueue : IDisposable
    {
        bool disposed;
        MapAreaViewModel parent;
        BlockingCollection<List<RealTimePoint>> points;
        public MapTrackQueue(MapAreaViewModel parent)
        {
            points = new BlockingCollection<List<RealTimePoint>>();
            this.parent = parent;
            Task.Run(ProcessQueue);
        }

        public void EnQueue(List<RealTimePoint> npoints)
        {
            points.Add(npoints);
        }

        public void Dispose()
        {
            disposed = true;
        }

        async void ProcessQueue()
        {
            while (!disposed && (parent != null))
            {
                if (parent?.IsActive ?? false)
                {
                    while (points.Count > 0)
                    {
                        parent.TrackingPoints = points.Take();
                    }
                }

                await Task.Delay(50);
            }
        }
    }
}
