using Melmevo.DataTypes;

namespace Melmevo.Charts
{
    /// <summary>
    /// Display information about the range displayed.
    /// </summary>
    public class DisplayedRangeInfo
    {
        /// <summary>
        /// Both ranges are fixed at construction; a different view needs a new instance.
        /// </summary>
        private readonly Range<double> rangeX;

        private readonly Range<double> rangeY;

        /// <summary>
        /// Initialises a new instance of the <see cref="DisplayedRangeInfo"/> class.
        /// </summary>
        /// <param name="rangeX">The X range displayed.</param>
        /// <param name="rangeY">The Y range displayed.</param>
        public DisplayedRangeInfo(Range<double> rangeX, Range<double> rangeY)
        {
            this.rangeX = rangeX;
            this.rangeY = rangeY;
        }

        /// <summary>
        /// Gets the X range.
        /// </summary>
        public Range<double> RangeX => rangeX;

        /// <summary>
        /// Gets the Y range.
        /// </summary>        
        public Range<double> RangeY => rangeY;
    }
}
