/*
 * Declares the routed commands for chart navigation and two small immutable argument types. The
 * commands are shared static RoutedCommand instances owned by Chart and named with a
 * "ChartNavigation." prefix, kept apart from the "Chart." commands. ZoomArgs bundles the
 * orientation, direction, ratio and anchor point of one zoom. AxisSizeChangedEventArgs reports an
 * axis's new height and width, with one flag telling the x axis from the y axis.
 */
using System.Windows.Input;
using System.Windows;
using Melmevo.WPF.Controls;

namespace Melmevo.Charts
{
    public static class ChartNavigationCommands
    {
        #region Public Properties
        /// <summary>
        /// This Zoom is a different object from ChartCommands.Zoom despite the same short name.
        /// Bindings match the object, so a handler for one never receives the other.
        /// </summary>
        public static readonly RoutedCommand Zoom = new RoutedCommand("ChartNavigation.Zoom", typeof(Chart));
        public static readonly RoutedCommand ZoomAxis = new RoutedCommand("ChartNavigation.ZoomAxis", typeof(Chart));
        public static readonly RoutedCommand RubberbandZoom = new RoutedCommand("ChartNavigation.RubberbandZoom", typeof(Chart));
        public static readonly RoutedCommand SelectRange = new RoutedCommand("ChartNavigation.SelectRange", typeof(Chart));
        public static readonly RoutedCommand Translate = new RoutedCommand("ChartNavigation.Translate", typeof(Chart));
        public static readonly RoutedCommand Expand = new RoutedCommand("ChartNavigation.Expand", typeof(Chart));
        public static readonly RoutedCommand Pan = new RoutedCommand("ChartNavigation.Pan", typeof(Chart));
        public static readonly RoutedCommand PanAxis = new RoutedCommand("ChartNavigation.PanAxis", typeof(Chart));
        public static readonly RoutedCommand CenterAxis = new RoutedCommand("ChartNavigation.CenterAxis", typeof(Chart));
        public static readonly RoutedCommand MoveCursor = new RoutedCommand("ChartNavigation.MoveCursor", typeof(Chart));
        /// <summary>
        /// AllCommands below is built from these fields in text order. Any field it references must
        /// be declared above it, or the array gets null in that place.
        /// </summary>
        public static readonly RoutedCommand DragVerticalThresholdLine = new RoutedCommand("ChartNavigation.DragVerticalThresholdLine", typeof(Chart));

        /// <summary>
        /// An ordered list of all the commands used by the chart navigations.
        /// </summary>
        public static readonly RoutedCommand[] AllCommands = new RoutedCommand[]
        {
            ChartNavigationCommands.Zoom, ChartNavigationCommands.ZoomAxis, ChartNavigationCommands.RubberbandZoom, ChartNavigationCommands.SelectRange, ChartNavigationCommands.Translate, ChartNavigationCommands.Expand, ChartNavigationCommands.Pan, ChartNavigationCommands.PanAxis, ChartNavigationCommands.CenterAxis,ChartNavigationCommands.MoveCursor,
        };
        #endregion
    }

    /// <summary>
    /// All four values are fixed by the constructor and exposed only through getters, so an
    /// instance cannot change after it is built.
    /// </summary>
    public class ZoomArgs
    {
        #region Private Fields
        private readonly ZoomOrientation orientation;
        private readonly ZoomDirection direction;
        /// <summary>
        /// The ratio is stored exactly as given, with no check for zero, negative or NaN values.
        /// </summary>
        private readonly double ratio;
        /// <summary>
        /// Point is a value type, so Location holds a copy taken at construction; later changes to
        /// the caller's point do not reach it.
        /// </summary>
        private readonly Point location;
        #endregion

        #region Constructors
        public ZoomArgs(ZoomOrientation zoomOrientation, ZoomDirection zoomDirection, double zoomRatio, Point zoomLocation)
        {
            this.orientation = zoomOrientation;
            this.direction = zoomDirection;
            this.ratio = zoomRatio;
            this.location = zoomLocation;
        }
        #endregion

        #region Public Properties
        public ZoomOrientation Orientation
        {
            get { return orientation; }
        }

        public ZoomDirection Direction
        {
            get { return direction; }
        }

        public double Ratio
        {
            get { return ratio; }
        }

        public Point Location
        {
            get { return location; }
        }
        #endregion
    }

    /// <summary>
    /// Provides data about axis size change.
    /// </summary>
    public class AxisSizeChangedEventArgs
    {
        #region Private Fields
        /// <summary>
        /// This flag is set only in the constructor and has no setter, so an instance's axis kind
        /// never changes.
        /// </summary>
        private bool isxAxis;
        #endregion

        #region Internal Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="AxisSizeChangedEventArgs"/> class.
        /// </summary>
        internal AxisSizeChangedEventArgs(bool isxaxis, double height, double width)
        {
            // The constructor is internal, so only this assembly creates these args. Height comes
            // before width in its parameters, so callers must pass them in that order.
            this.isxAxis = isxaxis;
            this.Height = height;
            this.Width = width;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets a value indicating whether this instance is x axis.
        /// </summary>
        public bool IsXAxis
        {
            get
            {
                return this.isxAxis;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is y axis.
        /// </summary>
        public bool IsYAxis
        {
            get
            {
                // IsYAxis is the negation of the same flag, so for any instance exactly one of
                // IsXAxis and IsYAxis is true.
                return !this.isxAxis;
            }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public double Width { get; private set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public double Height { get; private set; }
        #endregion
    }
}
