using System.Collections;

namespace Melmevo.Charts
{
    /// <summary>
    /// Subsampled data of a series held as <see cref="MinMaxDataPoint"/> items.
    /// </summary>
    internal class DataInfoMinMaxDataPoint : IDataInfo
    {
        public DataInfoMinMaxDataPoint(IDataSeries dataSeries, IList data)
        {
            DataSeries = dataSeries;
            Data = data;
        }

        public IDataSeries DataSeries { get; }

        public IList Data { get; }

        public double GetX(object dataPoint) => ((MinMaxDataPoint)dataPoint).X;

        public double GetY(object dataPoint) => ((MinMaxDataPoint)dataPoint).Y;

        public IDataPoint GetDataPoint(object dataPoint) => (MinMaxDataPoint)dataPoint;

        public double GetXAtIndex(int index) => GetX(Data[index]);

        public double GetYAtIndex(int index) => GetY(Data[index]);

        public IDataPoint GetDataPointAtIndex(int index) => (MinMaxDataPoint)Data[index];
    }
}
