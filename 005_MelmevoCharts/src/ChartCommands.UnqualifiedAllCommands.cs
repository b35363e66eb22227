/*
 * Declares the chart-wide routed commands as shared static fields and gathers them into one array.
 * The fields hold no behaviour. Each command carries only a name and the Chart owner type. Work
 * happens only when a CommandBinding on an element along the route handles Executed for that exact
 * instance. Many of the commands come as Left/Right or Start/End pairs. AllCommands reads the
 * fields while the class is being initialised, so it depends on being declared after them.
 */
namespace Melmevo.Charts
{
    using System.Windows.Input;
    
    /// <summary>
    /// Commands affecting all graphs in a chart
    /// </summary>
    public static class ChartCommands
    {
        /// <summary>
        /// The (name, owner type) constructor leaves InputGestures empty, so no key or mouse
        /// gesture triggers this command until an InputBinding or an added gesture does. With no
        /// CommandBinding on the route, CanExecute reports false and Execute does nothing.
        /// </summary>
        public static readonly RoutedCommand Zoom = new RoutedCommand("Chart.Zoom", typeof(Chart));

        /// <summary>
        /// Routing matches commands by reference, not by name. A handler bound to ZoomInHorizontal
        /// never receives another RoutedCommand instance, even one whose name string is the same.
        /// </summary>
        public static readonly RoutedCommand ZoomInHorizontal = new RoutedCommand("Chart.ZoomInHorizontal", typeof(Chart));

        public static readonly RoutedCommand ZoomOutHorizontal = new RoutedCommand("Chart.ZoomOutHorizontal", typeof(Chart));

        public static readonly RoutedCommand ZoomInVertical = new RoutedCommand("Chart.ZoomInVertical", typeof(Chart));

        public static readonly RoutedCommand ZoomOutVertical = new RoutedCommand("Chart.ZoomOutVertical", typeof(Chart));

        /// <summary>
        /// The name string repeats the field name after a Chart. prefix. WPF does not check names
        /// for uniqueness, so keeping the prefix and field name in step is what keeps Name readable
        /// and distinct from the ChartNavigation. commands.
        /// </summary>
        public static readonly RoutedCommand ZoomInFullHorizontal = new RoutedCommand("Chart.ZoomInFullHorizontal", typeof(Chart));

        public static readonly RoutedCommand ZoomOutFullHorizontal = new RoutedCommand("Chart.ZoomOutFullHorizontal", typeof(Chart));

        public static readonly RoutedCommand ZoomInFullVertical = new RoutedCommand("Chart.ZoomInFullVertical", typeof(Chart));

        public static readonly RoutedCommand ZoomOutFullVertical = new RoutedCommand("Chart.ZoomOutFullVertical", typeof(Chart));

        /// <summary>
        /// ZoomOutFull ends the zoom group; these ten zoom commands fill indexes 0 to 9 of
        /// AllCommands in this same order.
        /// </summary>
        public static readonly RoutedCommand ZoomOutFull = new RoutedCommand("Chart.ZoomOutFull", typeof(Chart));

        /// <summary>
        /// The move group starts with Left/Right pairs, each Left declared just before its Right.
        /// AllCommands keeps that pairing, so index 10 is MovePixelLeft and index 11 is
        /// MovePixelRight.
        /// </summary>
        public static readonly RoutedCommand MovePixelLeft = new RoutedCommand("Chart.MovePixelLeft", typeof(Chart));

        public static readonly RoutedCommand MovePixelRight = new RoutedCommand("Chart.MovePixelRight", typeof(Chart));

        public static readonly RoutedCommand MoveSampleLeft = new RoutedCommand("Chart.MoveSampleLeft", typeof(Chart));

        public static readonly RoutedCommand MoveSampleRight = new RoutedCommand("Chart.MoveSampleRight", typeof(Chart));

        public static readonly RoutedCommand MoveStepLeft = new RoutedCommand("Chart.MoveStepLeft", typeof(Chart));

        public static readonly RoutedCommand MoveStepRight = new RoutedCommand("Chart.MoveStepRight", typeof(Chart));

        public static readonly RoutedCommand MoveSmallStepLeft = new RoutedCommand("Chart.MoveSmallStepLeft", typeof(Chart));

        public static readonly RoutedCommand MoveSmallStepRight = new RoutedCommand("Chart.MoveSmallStepRight", typeof(Chart));

        public static readonly RoutedCommand MovePageLeft = new RoutedCommand("Chart.MovePageLeft", typeof(Chart));

        public static readonly RoutedCommand MovePageRight = new RoutedCommand("Chart.MovePageRight", typeof(Chart));

        /// <summary>
        /// From here the move commands come as Start/End pairs, with MoveToViewCenter as the one
        /// unpaired entry in the group.
        /// </summary>
        public static readonly RoutedCommand MoveToViewStart = new RoutedCommand("Chart.MoveToViewStart", typeof(Chart));

        public static readonly RoutedCommand MoveToViewEnd = new RoutedCommand("Chart.MoveToViewEnd", typeof(Chart));

        public static readonly RoutedCommand MoveToViewStartOrSelection = new RoutedCommand("Chart.MoveToViewStartOrSelection", typeof(Chart));

        public static readonly RoutedCommand MoveToViewEndOrSelection = new RoutedCommand("Chart.MoveToViewEndOrSelection", typeof(Chart));

        public static readonly RoutedCommand MoveToViewCenter = new RoutedCommand("Chart.MoveToViewCenter", typeof(Chart));

        public static readonly RoutedCommand MoveToStart = new RoutedCommand("Chart.MoveToStart", typeof(Chart));

        public static readonly RoutedCommand MoveToEnd = new RoutedCommand("Chart.MoveToEnd", typeof(Chart));

        public static readonly RoutedCommand MoveToStartOrMarker = new RoutedCommand("Chart.MoveToStartOrMarker", typeof(Chart));

        public static readonly RoutedCommand MoveToEndOrMarker = new RoutedCommand("Chart.MoveToEndOrMarker", typeof(Chart));

        /// <summary>
        /// SelectAll sits at index 29 of AllCommands, because the ten zoom and nineteen move
        /// commands come before it.
        /// </summary>
        public static readonly RoutedCommand SelectAll = new RoutedCommand("Chart.SelectAll", typeof(Chart));

        public static readonly RoutedCommand SelectPixelLeft = new RoutedCommand("Chart.SelectPixelLeft", typeof(Chart));

        public static readonly RoutedCommand SelectPixelRight = new RoutedCommand("Chart.SelectPixelRight", typeof(Chart));

        public static readonly RoutedCommand SelectSampleLeft = new RoutedCommand("Chart.SelectSampleLeft", typeof(Chart));

        public static readonly RoutedCommand SelectSampleRight = new RoutedCommand("Chart.SelectSampleRight", typeof(Chart));

        public static readonly RoutedCommand SelectStepLeft = new RoutedCommand("Chart.SelectStepLeft", typeof(Chart));

        public static readonly RoutedCommand SelectStepRight = new RoutedCommand("Chart.SelectStepRight", typeof(Chart));

        public static readonly RoutedCommand SelectSmallStepLeft = new RoutedCommand("Chart.SelectSmallStepLeft", typeof(Chart));

        public static readonly RoutedCommand SelectSmallStepRight = new RoutedCommand("Chart.SelectSmallStepRight", typeof(Chart));

        public static readonly RoutedCommand SelectPageLeft = new RoutedCommand("Chart.SelectPageLeft", typeof(Chart));

        public static readonly RoutedCommand SelectPageRight = new RoutedCommand("Chart.SelectPageRight", typeof(Chart));

        /// <summary>
        /// Names like this one join a select and a move in one command. It is still a plain
        /// RoutedCommand, and what it does is decided only by the handler bound to it.
        /// </summary>
        public static readonly RoutedCommand SelectToViewStartOrMoveToSelectionStart = new RoutedCommand("Chart.SelectToViewStartOrMoveToSelectionStart", typeof(Chart));

        public static readonly RoutedCommand SelectToViewEndOrMoveToSelectionEnd = new RoutedCommand("Chart.SelectToViewEndOrMoveToSelectionEnd", typeof(Chart));

        public static readonly RoutedCommand SelectToStart = new RoutedCommand("Chart.SelectToStart", typeof(Chart));

        public static readonly RoutedCommand SelectToEnd = new RoutedCommand("Chart.SelectToEnd", typeof(Chart));

        public static readonly RoutedCommand SelectToStartOrMarker = new RoutedCommand("Chart.SelectToStartOrMarker", typeof(Chart));

        public static readonly RoutedCommand SelectToEndOrMarker = new RoutedCommand("Chart.SelectToEndOrMarker", typeof(Chart));

        /// <summary>
        /// The shift pair follows the seventeen select commands at indexes 46 and 47, and the data
        /// series pair takes 48 and 49.
        /// </summary>
        public static readonly RoutedCommand ShiftSelectionLeft = new RoutedCommand("Chart.ShiftSelectionLeft", typeof(Chart));

        public static readonly RoutedCommand ShiftSelectionRight = new RoutedCommand("Chart.ShiftSelectionRight", typeof(Chart));

        public static readonly RoutedCommand SwitchToPreviousDataSeries = new RoutedCommand("Chart.SwitchToPreviousDataSeries", typeof(Chart));

        public static readonly RoutedCommand SwitchToNextDataSeries = new RoutedCommand("Chart.SwitchToNextDataSeries", typeof(Chart));

        /// <summary>
        /// StoreView and RestoreView are the last two fields and take indexes 50 and 51, for 52
        /// commands in all.
        /// </summary>
        public static readonly RoutedCommand StoreView = new RoutedCommand("Chart.StoreView", typeof(Chart));

        public static readonly RoutedCommand RestoreView = new RoutedCommand("Chart.RestoreView", typeof(Chart));

        /// <summary>
        /// Static field initializers run top to bottom, so this array must stay below every command
        /// it lists; moved above them, it would be filled with nulls.
        /// </summary>
        public static readonly RoutedCommand[] AllCommands =
        {
            Zoom, ZoomInHorizontal, ZoomOutHorizontal, ZoomInVertical, ZoomOutVertical, ZoomInFullHorizontal, ZoomOutFullHorizontal, ZoomInFullVertical, ZoomOutFullVertical, ZoomOutFull, 
            MovePixelLeft, MovePixelRight, MoveSampleLeft, MoveSampleRight, MoveStepLeft, MoveStepRight, MoveSmallStepLeft, MoveSmallStepRight, MovePageLeft, MovePageRight, MoveToViewStart, MoveToViewEnd, MoveToViewStartOrSelection, MoveToViewEndOrSelection, MoveToViewCenter, MoveToStart, MoveToEnd, MoveToStartOrMarker, MoveToEndOrMarker,
            SelectAll, SelectPixelLeft, SelectPixelRight, SelectSampleLeft, SelectSampleRight,
            SelectStepLeft, SelectStepRight, SelectSmallStepLeft, SelectSmallStepRight, SelectPageLeft, SelectPageRight, SelectToViewStartOrMoveToSelectionStart, SelectToViewEndOrMoveToSelectionEnd, SelectToStart, SelectToEnd, SelectToStartOrMarker, SelectToEndOrMarker, ShiftSelectionLeft, ShiftSelectionRight,
            SwitchToPreviousDataSeries, SwitchToNextDataSeries,
            StoreView, RestoreView 
        };
    }
}
