using System.Windows.Input;

namespace Melmevo.Charts
{
    /// <summary>
    /// Fixed zoom factors shared by the mouse and keyboard zoom handling.
    /// </summary>
    internal static class ChartNavigation
    {
        /// <summary>
        /// Both Alt keys are listed, so either the left or the right one selects the slow ratios.
        /// </summary>
        public static readonly Key[] SlowZoomKeys = new Key[] { Key.LeftAlt, Key.RightAlt };

        /// <summary>
        /// Relates how much the mouse wheel zooms in or out.
        /// </summary>
        public static readonly double MouseWheelZoomRatio = 1.25;

        /// <summary>
        /// Relates how much the mouse wheel zooms in or out when zooming slowly.
        /// </summary>
        public static readonly double MouseSlowWheelZoomRatio = 1.05;

        /// <summary>
        /// Relates how much grid is zoomed in and out by using '+' and '-' keys, respectively.
        /// </summary>
        public static readonly double KeyboardZoomRatio = 1.25;

        /// <summary>
        /// Relates how much grid is zoomed in and out by using '+' and '-' keys, respectively, when zooming slowly.
        /// </summary>
        public static readonly double KeyboardSlowZoomRatio = 1.1;
    }
}
