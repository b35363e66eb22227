using System.Collections;

namespace Melmevo.Charts
{
    /// <summary>
    /// Data info interface.
    /// </summary>
    internal interface IDataInfo
    {
        /// <summary>
        /// Gets an object containing chart and data information.
        /// </summary>
        IDataSeries DataSeries { get; }

        /// <summary>
        /// Gets graph data. Data capped at MaxDataPoints.
        /// </summary>
        IList Data { get; }

        /// <summary>
        /// Get value of a specified data point member for an X axis.
        /// </summary>
        /// <param name="dataPoint">Data point to select X value from.</param>
        /// <returns>X selected X value.</returns>
        double GetX(object dataPoint);

        /// <summary>
        /// Get value of a specified data point member for an Y axis.
        /// </summary>
        /// <param name="dataPoint">Data point to select Y value from.</param>
        /// <returns>Y selected Y value.</returns>
        double GetY(object dataPoint);

        /// <summary>
        /// Gets value of <see cref="IDataPoint"/> interface.
        /// </summary>
        /// <param name="dataPoint">Data point to use.</param>
        /// <returns><see cref="IDataPoint"/> interface implemented by this data point.</returns>
        IDataPoint GetDataPoint(object dataPoint);

        /// <summary>
        /// Get value of a specified data point member for an X axis.
        /// </summary>
        /// <param name="index">Index of data point to select X value from.</param>
        /// <returns>X selected X value.</returns>
        double GetXAtIndex(int index);

        /// <summary>
        /// Get value of a specified data point member for an Y axis.
        /// </summary>
        /// <param name="index">Index of data point to select Y value from.</param>
        /// <returns>Y selected Y value.</returns>
        double GetYAtIndex(int index);

        /// <summary>
        /// Gets value of <see cref="IDataPoint"/> interface.
        /// </summary>
        /// <param name="index">Index of data point to use.</param>
        /// <returns><see cref="IDataPoint"/> interface implemented by this data point.</returns>
        IDataPoint GetDataPointAtIndex(int index);
    }
}
