#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Melmevo.Core;

#endregion

namespace Melmevo.Charts
{
    /// <summary>
    /// Defines a three-dimensional data point.
    /// </summary>
    [DebuggerDisplay("({X}, {Y}, {Z})")]
    public struct DataPoint3D : IDataPoint
    {
        /// <summary>
        /// The readonly fields keep the struct immutable once it is built.
        /// </summary>
        private readonly double x;
        private readonly double y;
        private readonly double z;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint3D"/> struct.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public DataPoint3D(double x, double y)
        {
            this.x = x;
            this.y = y;
            // NaN marks the missing z, which makes the point report IsValid as false.
            this.z = double.NaN;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint3D"/> struct.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        public DataPoint3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint3D"/> struct.
        /// </summary>
        /// <param name="values">The values.</param>
        public DataPoint3D(Tuple<double, double, double> values)
        {
            // A null tuple throws NullReferenceException on the first member access.
            this.x = values.Item1;
            this.y = values.Item2;
            this.z = values.Item3;
        }

        /// <summary>
        /// Gets the x coordinate.
        /// </summary>
        public double X
        {
            get { return this.x; }
        }

        /// <summary>
        /// Gets the y coordinate.
        /// </summary>
        public double Y
        {
            get { return this.y; }
        }

        /// <summary>
        /// Gets the z coordinate.
        /// </summary>
        public double Z
        {
            get { return this.z; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DataPoint3D"/> is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool IsValid
        {
            get
            {
                // Under IEEE 754 a double equals itself unless it is NaN, so this is false only
                // when Z is NaN. X and Y are not checked, and infinities pass. new DataPoint3D(1,
                // 2) is invalid, while default(DataPoint3D) has Z = 0 and is valid.
                return this.z == this.z;
            }
        }
    }

    /// <summary>
    /// Defines a two-dimensional data point.
    /// </summary>
    [DebuggerDisplay("({X}, {Y})")]
    public struct DataPoint : IDataPoint
    {
        private readonly double x;
        private readonly double y;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint"/> struct.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        public DataPoint(double x)
        {
            this.x = x;
            // NaN marks a point with no y value, so IsValid reports false.
            this.y = double.NaN;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint"/> struct.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public DataPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="dataPoint">The data point to be copied.</param>
        public DataPoint(IDataPoint dataPoint)
        {
            // Only X and Y are copied, so any Z is dropped. Copying the invalid new DataPoint3D(1,
            // 2) gives DataPoint(1, 2), which is valid.
            this.x = dataPoint.X;
            this.y = dataPoint.Y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint"/> struct.
        /// </summary>
        /// <param name="pair">The x/y coordniate pair.</param>
        public DataPoint(KeyValuePair<double, double> pair)
        {
            this.x = pair.Key;
            this.y = pair.Value;
        }

        /// <summary>
        /// Gets the x coordinate.
        /// </summary>
        public double X
        {
            get { return this.x; }
        }

        /// <summary>
        /// Gets the y coordinate.
        /// </summary>
        public double Y
        {
            get { return this.y; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DataPoint"/> is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool IsValid
        {
            get
            {
                // False only when Y is NaN; X is not checked. new DataPoint(5) is invalid, while
                // default(DataPoint) is (0, 0) and valid.
                return this.y == this.y;
            }
        }
    }
}
