using System.Collections;
using System.Collections.Generic;
using Melmevo.DataTypes;

namespace Melmevo.Charts
{
    /// <summary>
    /// Wraps subsampled data in the subsampled data info that reads its kind of item, as
    /// <see cref="DataInfoFactory"/> does for plain data.
    /// </summary>
    internal static class SubsampledDataInfoFactory
    {
        public static ISubsampledDataInfo Create(IDataSeries dataSeries, IList data, Range<double> minMaxY, double lastSubsampleIndex, int firstSampleOfLastSubsampleIndex, IDataInfo lastSubsampleData)
        {
            if (data is IList<MinMaxDataPoint>)
            {
                return new SubsampledDataInfoMinMaxDataPoint(dataSeries, data, minMaxY, lastSubsampleIndex, firstSampleOfLastSubsampleIndex, lastSubsampleData);
            }

            if (data is IList<KeyValuePair<double, double>>)
            {
                return new SubsampledDataInfoKeyValuePair(dataSeries, data, minMaxY, lastSubsampleIndex, firstSampleOfLastSubsampleIndex, lastSubsampleData);
            }

            return new SubsampledDataInfoIDataPoint(dataSeries, data, minMaxY, lastSubsampleIndex, firstSampleOfLastSubsampleIndex, lastSubsampleData);
        }
    }
}
