/*
 * Declares a key triple for a data series and its X and Y axes, plus an interface that takes lists
 * of these triples.
 */
using Melmevo.DataTypes;
using System.Collections.Generic;

namespace Melmevo.Charts
{
    public struct GraphInfo
    {
        public string DataSeriesKey;
        public string XAxisKey;
        public string YXisKey;
    }

    public interface IChartVM
    {
        bool GraphFromOtherChartDropped(List<GraphInfo> GraphKeys, int index);

        void GraphFromThisGraphTakenOut(List<GraphInfo> GraphKeys);
    }
}
