/*
 * Carries an axis's new height and width with one flag for whether it is the x-axis; IsYAxis is
 * that flag negated, so exactly one of the two is true.
 */
namespace Melmevo.Charts
{
    public class AxisSizeChangedEventArgs
    {
        private bool isxAxis;

        /// <summary>
        /// Arguments come height first, then width, the reverse of the property order below.
        /// </summary>
        internal AxisSizeChangedEventArgs(bool isxaxis, double height, double width)
        {
            this.isxAxis = isxaxis;
            this.Height = height;
            this.Width = width;
        }

        public bool IsXAxis
        {
            get
            {
                return this.isxAxis;
            }
        }

        public bool IsYAxis
        {
            get
            {
                return !this.isxAxis;
            }
        }

        public double Width { get; private set; }

        public double Height { get; private set; }
    }
}
