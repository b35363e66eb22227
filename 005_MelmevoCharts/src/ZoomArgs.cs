/*
 * Carries one zoom request as four values fixed at construction: an orientation, a direction, a
 * ratio and a Point.
 */
namespace Melmevo.Charts
{
    using System.Windows;
    using Melmevo.WPF.Controls;

    public class ZoomArgs
    {
        private readonly ZoomOrientation orientation;

        private readonly ZoomDirection direction;

        private readonly double ratio;

        private readonly Point location;

        /// <summary>
        /// Stores each argument as given with no range check, so a ratio of 0, 1 or below zero
        /// reaches the reader unchanged. Point is a struct and is copied into the field.
        /// </summary>
        public ZoomArgs(ZoomOrientation zoomOrientation, ZoomDirection zoomDirection, double zoomRatio, Point zoomLocation)
        {
            this.orientation = zoomOrientation;
            this.direction = zoomDirection;
            this.ratio = zoomRatio;
            this.location = zoomLocation;
        }

        public ZoomOrientation Orientation
        {
            get { return this.orientation; }
        }

        public ZoomDirection Direction
        {
            get { return this.direction; }
        }

        public double Ratio
        {
            get { return this.ratio; }
        }

        public Point Location
        {
            get { return this.location; }
        }
    }
}
