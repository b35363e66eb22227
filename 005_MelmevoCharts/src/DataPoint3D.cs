using System.Diagnostics;
using Melmevo.Utilities;

namespace Melmevo.Charts
{
    /// <summary>
    /// Represents a x,y,z point.
    /// </summary>
    [DebuggerDisplay("({X}, {Y}, {Z})")]
    public struct DataPoint3D : IDataPoint
    {
        #region Private Fields
        private readonly double x;
        private readonly double y;
        private readonly double z;
        #endregion

        #region Public Constructors
        /// <summary>
        /// With no Z value the point is invalid, even though X and Y are set.
        /// </summary>
        public DataPoint3D(double x, double y)
        {
            this.x = x;
            this.y = y;
            z = double.NaN;
        }

        /// <summary>
        /// Creates a valid point.
        /// </summary>
        /// <param name="x">The X coordinate of a data point.</param>
        /// <param name="y">The Y coordinate of a data point.</param>
        /// <param name="z">The Z coordinate of a data point.</param>
        public DataPoint3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// A null tuple throws NullReferenceException when Item1 is read.
        /// </summary>
        public DataPoint3D(System.Tuple<double, double, double> values)
        {
            this.x = values.Item1;
            this.y = values.Item2;
            this.z = values.Item3;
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

        /// <summary>
        /// Gets the Z coordinate of a data point.
        /// </summary>
        public double Z
        {
            get { return z; }
        }

        public bool IsValid
        {
            // Validity depends only on Z, whereas DataPoint checks Y. A point with NaN for X or Y
            // still counts as valid. default(DataPoint3D) has Z = 0, so it is valid.
            get { return !z.IsNaN(); }
        }
        #endregion
    }
}
