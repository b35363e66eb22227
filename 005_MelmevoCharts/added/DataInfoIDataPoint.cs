using System.Collections;

namespace Melmevo.Charts
{
    /// <summary>
    /// The data of a series held as <see cref="IDataPoint"/> items.
    /// </summary>
    internal class DataInfoIDataPoint : IDataInfo
    {
        public DataInfoIDataPoint(IDataSeries dataSeries, IList data)
        {
            DataSeries = dataSeries;
            Data = data;
        }

        public IDataSeries DataSeries { get; }

        public IList Data { get; }

        public double GetX(object dataPoint) => ((IDataPoint)dataPoint).X;

        public double GetY(object dataPoint) => ((IDataPoint)dataPoint).Y;

        public IDataPoint GetDataPoint(object dataPoint) => (IDataPoint)dataPoint;

        public double GetXAtIndex(int index) => GetX(Data[index]);

        public double GetYAtIndex(int index) => GetY(Data[index]);

        public IDataPoint GetDataPointAtIndex(int index) => (IDataPoint)Data[index];
    }
}
