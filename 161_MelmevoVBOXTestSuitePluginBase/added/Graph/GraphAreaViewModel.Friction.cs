using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Charts;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// A report's figures read from the graph's series of one region or one session: the largest Y,
    /// the area under the curve and the average Y, over the whole series or between two X values
    /// (the friction test's slip window). A region or session without a series of those axes gives 0.
    /// </summary>
    public partial class GraphAreaViewModel
    {
        public double GetMaxYAxisValue(Guid regionId, MelmevoChannel xAxis, MelmevoChannel yAxis, double? xMin = null, double? xMax = null)
        {
            GraphDataSeries series = SeriesOfAxes(xAxis, yAxis).FirstOrDefault(s => s.RegionID == regionId);
            return series == null ? 0 : series.MaxYValueInXRange(xMin, xMax);
        }

        public double GetAreaUnderCurve(Guid regionId, MelmevoChannel xAxis, MelmevoChannel yAxis, double? xMin = null, double? xMax = null)
        {
            GraphDataSeries series = SeriesOfAxes(xAxis, yAxis).FirstOrDefault(s => s.RegionID == regionId);
            return series == null || series.Data.Count == 0 ? 0 : series.GetAreaUnderCurve(xMin, xMax);
        }

        public double GetAverageValue(string sessionKey, MelmevoChannel xAxis, MelmevoChannel yAxis, double? xMin = null, double? xMax = null)
        {
            GraphDataSeries series = SeriesOfAxes(xAxis, yAxis).FirstOrDefault(s => s.SessionName == sessionKey);
            return series == null ? 0 : series.GetAverage(xMin, xMax);
        }

        private IEnumerable<GraphDataSeries> SeriesOfAxes(MelmevoChannel xAxis, MelmevoChannel yAxis)
        {
            return (GraphData ?? Enumerable.Empty<IDataSeries>()).OfType<GraphDataSeries>()
                .Where(s => s.XAxis?.Channel?.Channel != null && s.XAxis.Channel.Channel.Equals(xAxis)
                         && s.YAxis?.Channel?.Channel != null && s.YAxis.Channel.Channel.Equals(yAxis));
        }
    }
}
