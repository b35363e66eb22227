/*
 * Holds one X,Y chart sample that always reports itself valid; points sort by X alone, while
 * equality needs both coordinates to match.
 */
using System;
using Melmevo.Charts;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public struct GraphDataPoint : IDataPoint, IComparable<GraphDataPoint>
    {
        private double x;
        private double y;

        public GraphDataPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public bool IsValid => true;

        public double X => x;

        public double Y => y;

        /// <summary>
        /// Y is ignored here, so (1,2) and (1,5) compare as 0 although Equals says they differ.
        /// </summary>
        public int CompareTo(GraphDataPoint other)
        {
            return x.CompareTo(other.x);
        }

        public override bool Equals(object? obj)
        {
            return obj is GraphDataPoint && x == ((GraphDataPoint)obj).x && y == ((GraphDataPoint)obj).y;
        }

        public override int GetHashCode()
        {
            return (x.ToString() + "," + y.ToString()).GetHashCode();
        }
    }
}
