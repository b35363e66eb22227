using System.Collections.Generic;
using System.Diagnostics;
using Melmevo.Utilities;

namespace Melmevo.Charts
{
    /// <summary>
    /// Represents a data point
    /// </summary>
    [DebuggerDisplay("({X}, {Y})")]
    public struct DataPoint : IDataPoint
    {
        #region Private Fields
        private readonly double x;
        private readonly double y;
        #endregion

        #region Public Constructors
        /// <summary>
        /// Only sets X. 
        /// </summary>
        /// <param name="x">The X coordinate of a data point.</param>
        public DataPoint(double x)
        {
            this.x = x;
            // NaN for Y marks the point as invalid. See IsValid.
            this.y = double.NaN;
        }

        /// <summary>
        /// Creates a valid point.
        /// </summary>
        /// <param name="x">The X coordinate of a data point.</param>
        /// <param name="y">The Y coordinate of a data point.</param>
        public DataPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Constructor for creating data point out of another data point.
        /// </summary>
        /// <param name="dataPoint">The data point from which to create a new point.</param>
        public DataPoint(IDataPoint dataPoint)
        {
            // Only X and Y are copied. If the source is a DataPoint3D, its Z value is dropped.
            this.x = dataPoint.X;
            this.y = dataPoint.Y;
        }

        /// <summary>
        /// The key becomes X and the value becomes Y.
        /// </summary>
        public DataPoint(KeyValuePair<double, double> pair)
        {
            this.x = pair.Key;
            this.y = pair.Value;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the X coordinate of a data point.
        /// </summary>
        public double X
        {
            get { return x; }
        }

        /// <summary>
        /// Gets the Y coordinate of a data point.
        /// </summary>
        public double Y
        {
            get { return y; }
        }

        public bool IsValid 
        {
            // Validity depends only on Y. A point with NaN for X still counts as valid.
            // default(DataPoint) has Y = 0, so it is valid.
            get { return !this.y.IsNaN(); }
        }
        #endregion
    }
}
