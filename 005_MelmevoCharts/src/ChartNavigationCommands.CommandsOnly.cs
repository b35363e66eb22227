/*
 * Declares the navigation routed commands, named with a ChartNavigation. prefix and owned by
 * Chart, plus an array of them. They are separate instances from the ChartCommands fields.
 * Bindings for one set therefore never handle the other, even for the two commands both called
 * Zoom.
 */
namespace Melmevo.Charts
{
    using System.Windows.Input;

    /// <summary>
    /// Command relating to chart navigation.
    /// </summary>
    public static class ChartNavigationCommands
    {
        /// <summary>
        /// Shares its field name with ChartCommands.Zoom but is a distinct object named
        /// ChartNavigation.Zoom.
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

        public static readonly RoutedCommand DragVerticalThresholdLine = new RoutedCommand("ChartNavigation.DragVerticalThresholdLine", typeof(Chart));

        /// <summary>
        /// Built after the fields it reads, since static initializers run in textual order. It
        /// lists ten entries, from Zoom to MoveCursor.
        /// </summary>
        public static readonly RoutedCommand[] AllCommands = { Zoom, ZoomAxis, RubberbandZoom, SelectRange, Translate, Expand, Pan, PanAxis, CenterAxis, MoveCursor };
    }
}
