using System.Collections;
using System.Collections.Generic;

namespace Melmevo.Charts
{
    /// <summary>
    /// The data of a series held as <see cref="KeyValuePair{TKey, TValue}"/> of X (key) and Y (value).
    /// </summary>
    internal class DataInfoKeyValuePair : IDataInfo
    {
        public DataInfoKeyValuePair(IDataSeries dataSeries, IList data)
        {
            DataSeries = dataSeries;
            Data = data;
        }

        public IDataSeries DataSeries { get; }

        public IList Data { get; }

        public double GetX(object dataPoint) => ((KeyValuePair<double, double>)dataPoint).Key;

        public double GetY(object dataPoint) => ((KeyValuePair<double, double>)dataPoint).Value;

        public IDataPoint GetDataPoint(object dataPoint) => new DataPoint((KeyValuePair<double, double>)dataPoint);

        public double GetXAtIndex(int index) => GetX(Data[index]);

        public double GetYAtIndex(int index) => GetY(Data[index]);

        public IDataPoint GetDataPointAtIndex(int index) => GetDataPoint(Data[index]);
    }
}
