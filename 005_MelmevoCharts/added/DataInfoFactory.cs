using System.Collections;
using System.Collections.Generic;

namespace Melmevo.Charts
{
    /// <summary>
    /// Wraps a list of points in the data info that reads its kind of item: subsample points,
    /// X/Y key-value pairs, or any other <see cref="IDataPoint"/>.
    /// </summary>
    internal static class DataInfoFactory
    {
        public static IDataInfo Create(IDataSeries dataSeries, IList data)
        {
            if (data is IList<MinMaxDataPoint>)
            {
                return new DataInfoMinMaxDataPoint(dataSeries, data);
            }

            if (data is IList<KeyValuePair<double, double>>)
            {
                return new DataInfoKeyValuePair(dataSeries, data);
            }

            return new DataInfoIDataPoint(dataSeries, data);
        }
    }
}
