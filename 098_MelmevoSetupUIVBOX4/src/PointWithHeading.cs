/*
 * Holds X and Y coordinates with an optional heading, null when not supplied; all three are set
 * only by the constructor.
 */
using Melmevo.Utilities.Win;

namespace Melmevo.SetupUI.VBOX4
{
    public class PointWithHeading : BasePropertyChanged
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double? Heading { get; private set; }

        public PointWithHeading(double x, double y, double? heading = null)
        {
            X = x;
            Y = y;
            Heading = heading;
        }
    }
}
