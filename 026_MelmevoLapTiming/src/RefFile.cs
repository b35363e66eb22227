using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.LapTiming
{
    /// <summary>
    /// An object to represent a Melmevo REF file.
    /// </summary>
    public class RefFile
    {
        /// <summary>
        /// The splits.
        /// </summary>
        private List<SplitPoint> splits;

        /// <summary>
        /// Gets or sets the splits.
        /// </summary>
        /// <value>
        /// The splits.
        /// </value>
        public List<SplitPoint> Splits { get => splits ?? (splits = new List<SplitPoint>()); set => splits = value; }

        /// <summary>
        /// Gets or sets the base point.
        /// </summary>
        /// <value>
        /// The base point.
        /// </value>
        public (long Latitude, long Longitude, double Altitude) BasePoint { get; set; }

        /// <summary>
        /// Gets or sets the lap time.
        /// </summary>
        /// <value>
        /// The lap time.
        /// </value>
        public uint LapTime { get; set; }

        /// <summary>
        /// Gets or sets the data point count.
        /// </summary>
        /// <value>
        /// The data point count.
        /// </value>
        public uint DataPointCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is fixed reference.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is fixed reference; otherwise, <c>false</c>.
        /// </value>
        public bool IsFixedReference { get; set; }

        /// <summary>
        /// Gets or sets the data points.
        /// </summary>
        /// <value>
        /// The data points.
        /// </value>
        public RefFileDataPoint[] DataPoints { get; set; }
    }

    /// <summary>
    /// One sample of a reference lap: a planar offset, the elapsed time from the lap start, and an
    /// optional sample number and speed.
    /// </summary>
    public class RefFileDataPoint
    {
        public RefFileDataPoint(double xOffset, double yOffset, uint millisecondsSinceStart, uint? sampleNumber = null, double? speedKph = null)
        {
            this.XOffset = xOffset;
            this.YOffset = yOffset;
            this.MillisecondsSinceStart = millisecondsSinceStart;
            this.SampleNumber = sampleNumber;
            this.SpeedKph = speedKph;
        }

        public double XOffset { get; }

        public double YOffset { get; }

        /// <summary>
        /// Unsigned milliseconds limit a lap to about 49.7 days, and no value can be negative.
        /// </summary>
        public uint MillisecondsSinceStart { get; }

        /// <summary>
        /// Null means the sample number or speed was not recorded, which is different from a
        /// recorded zero.
        /// </summary>
        public uint? SampleNumber { get; }

        public double? SpeedKph { get; }
    }
}
