namespace Melmevo.Charts
{
    using System.Windows.Input;

    /// <summary>
    /// Constants relating to chart navigation. Does not contain any RoutedCommand.
    /// </summary>
    internal static class ChartNavigation
    {
        /// <summary>
        /// Holding either Alt key selects the slow zoom ratios below.
        /// </summary>
        public static readonly Key[] SlowZoomKeys = { Key.LeftAlt, Key.RightAlt };

        /// <summary>
        /// Each wheel step scales by this ratio, so two steps give 1.25 * 1.25 = 1.5625.
        /// </summary>
        public static readonly double MouseWheelZoomRatio = 1.25;

        public static readonly double MouseSlowWheelZoomRatio = 1.05;

        public static readonly double KeyboardZoomRatio = 1.25;

        /// <summary>
        /// The slow keyboard ratio is above the slow wheel ratio (1.1 against 1.05), while both
        /// normal ratios are 1.25.
        /// </summary>
        public static readonly double KeyboardSlowZoomRatio = 1.1;
    }
}
