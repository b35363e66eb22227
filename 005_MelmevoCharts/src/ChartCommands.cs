/*
 * Declares the chart's routed commands as shared static instances, grouped into zoom, move,
 * select, selection shift, data-series switching and view store/restore. Each is a WPF
 * RoutedCommand with a unique name and Chart as its owner type. A RoutedCommand holds no logic of
 * its own: executing it raises a routed event that travels the element tree until a CommandBinding
 * for that exact instance handles it. AllCommands gathers every field once, in declaration order,
 * so code can walk the whole set without naming each command.
 */
using System.Windows.Input;
using System.Windows;
using Melmevo.WPF.Controls;

namespace Melmevo.Charts
{
    /// <summary>
    /// The class is static and has only static readonly fields, so one set of command objects is
    /// shared by every chart and every binding. Bindings match these exact instances, not their
    /// name strings.
    /// </summary>
    public static class ChartCommands
    {
        #region Public Fields
        /// <summary>
        /// This Zoom is a different object from ChartNavigationCommands.Zoom even though the short
        /// names match, so a binding for one never handles the other. The first argument becomes
        /// RoutedCommand.Name and Chart becomes its OwnerType.
        /// </summary>
        public static readonly RoutedCommand Zoom = new RoutedCommand("Chart.Zoom", typeof(Chart));

        /// <summary>
        /// The next eight zoom commands pair In and Out for each axis, in a plain and a Full form.
        /// These declarations store no zoom amount, so the size of each step is decided entirely by
        /// the handler bound to the command.
        /// </summary>
        public static readonly RoutedCommand ZoomInHorizontal = new RoutedCommand("Chart.ZoomInHorizontal", typeof(Chart));
        public static readonly RoutedCommand ZoomOutHorizontal = new RoutedCommand("Chart.ZoomOutHorizontal", typeof(Chart));
        public static readonly RoutedCommand ZoomInVertical = new RoutedCommand("Chart.ZoomInVertical", typeof(Chart));
        public static readonly RoutedCommand ZoomOutVertical = new RoutedCommand("Chart.ZoomOutVertical", typeof(Chart));
        public static readonly RoutedCommand ZoomInFullHorizontal = new RoutedCommand("Chart.ZoomInFullHorizontal", typeof(Chart));
        public static readonly RoutedCommand ZoomOutFullHorizontal = new RoutedCommand("Chart.ZoomOutFullHorizontal", typeof(Chart));
        public static readonly RoutedCommand ZoomInFullVertical = new RoutedCommand("Chart.ZoomInFullVertical", typeof(Chart));
        public static readonly RoutedCommand ZoomOutFullVertical = new RoutedCommand("Chart.ZoomOutFullVertical", typeof(Chart));
        /// <summary>
        /// ZoomOutFull names no axis and has no In counterpart among these fields.
        /// </summary>
        public static readonly RoutedCommand ZoomOutFull = new RoutedCommand("Chart.ZoomOutFull", typeof(Chart));

        /// <summary>
        /// The Move commands come in Left/Right pairs at pixel, sample, step, small step and page
        /// sizes. No distance is stored here; each handler decides how far its command moves.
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
        /// The MoveTo commands name a target point instead of a step size. The OrSelection and
        /// OrMarker variants name two possible targets, and choosing between them is left to
        /// whatever handles the command.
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
        /// The Select commands parallel the Move pairs at pixel, sample, step, small step and page
        /// sizes, plus SelectAll and the SelectTo targets. There is no view-centre counterpart.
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
        /// Each of these two names combines a select and a move, so one command object stands for
        /// both actions; which one happens is decided in its handler.
        /// </summary>
        public static readonly RoutedCommand SelectToViewStartOrMoveToSelectionStart = new RoutedCommand("Chart.SelectToViewStartOrMoveToSelectionStart", typeof(Chart));
        public static readonly RoutedCommand SelectToViewEndOrMoveToSelectionEnd = new RoutedCommand("Chart.SelectToViewEndOrMoveToSelectionEnd", typeof(Chart));
        public static readonly RoutedCommand SelectToStart = new RoutedCommand("Chart.SelectToStart", typeof(Chart));
        public static readonly RoutedCommand SelectToEnd = new RoutedCommand("Chart.SelectToEnd", typeof(Chart));
        public static readonly RoutedCommand SelectToStartOrMarker = new RoutedCommand("Chart.SelectToStartOrMarker", typeof(Chart));
        public static readonly RoutedCommand SelectToEndOrMarker = new RoutedCommand("Chart.SelectToEndOrMarker", typeof(Chart));

        /// <summary>
        /// In AllCommands, the ShiftSelection pair sits between the Select group and the
        /// data-series pair. Keep the array in step if commands are added or reordered here.
        /// </summary>
        public static readonly RoutedCommand ShiftSelectionLeft = new RoutedCommand("Chart.ShiftSelectionLeft", typeof(Chart));
        public static readonly RoutedCommand ShiftSelectionRight = new RoutedCommand("Chart.ShiftSelectionRight", typeof(Chart));

        public static readonly RoutedCommand SwitchToPreviousDataSeries = new RoutedCommand("Chart.SwitchToPreviousDataSeries", typeof(Chart));
        public static readonly RoutedCommand SwitchToNextDataSeries = new RoutedCommand("Chart.SwitchToNextDataSeries", typeof(Chart));

        /// <summary>
        /// StoreView and RestoreView hold no view state themselves; whatever a restore brings back
        /// must be kept by the handlers bound to these commands.
        /// </summary>
        public static readonly RoutedCommand StoreView = new RoutedCommand("Chart.StoreView", typeof(Chart));
        /// <summary>
        /// AllCommands must stay below every command field, because static field initializers run
        /// in text order. An array placed earlier would capture null for any field declared after
        /// it.
        /// </summary>
        public static readonly RoutedCommand RestoreView = new RoutedCommand("Chart.RestoreView", typeof(Chart));

        /// <summary>
        /// An ordered list of all the commands used by the chart.
        /// </summary>
        public static readonly RoutedCommand[] AllCommands = new RoutedCommand[]
        {
            ChartCommands.Zoom, ChartCommands.ZoomInHorizontal, ChartCommands.ZoomOutHorizontal, ChartCommands.ZoomInVertical, ChartCommands.ZoomOutVertical, ChartCommands.ZoomInFullHorizontal, ChartCommands.ZoomOutFullHorizontal, ChartCommands.ZoomInFullVertical, ChartCommands.ZoomOutFullVertical, ChartCommands.ZoomOutFull,
            ChartCommands.MovePixelLeft, ChartCommands.MovePixelRight, ChartCommands.MoveSampleLeft, ChartCommands.MoveSampleRight, ChartCommands.MoveStepLeft, ChartCommands.MoveStepRight, ChartCommands.MoveSmallStepLeft, ChartCommands.MoveSmallStepRight,  ChartCommands.MovePageLeft, ChartCommands.MovePageRight, 
            ChartCommands.MoveToViewStart, ChartCommands.MoveToViewEnd, ChartCommands.MoveToViewStartOrSelection, ChartCommands.MoveToViewEndOrSelection, ChartCommands.MoveToViewCenter, ChartCommands.MoveToStart, ChartCommands.MoveToEnd, ChartCommands.MoveToStartOrMarker, ChartCommands.MoveToEndOrMarker, 
            ChartCommands.SelectAll, ChartCommands.SelectPixelLeft, ChartCommands.SelectPixelRight, ChartCommands.SelectSampleLeft, ChartCommands.SelectSampleRight, ChartCommands.SelectStepLeft, ChartCommands.SelectStepRight, ChartCommands.SelectSmallStepLeft, ChartCommands.SelectSmallStepRight, ChartCommands.SelectPageLeft, ChartCommands.SelectPageRight, ChartCommands.SelectToViewStartOrMoveToSelectionStart, ChartCommands.SelectToViewEndOrMoveToSelectionEnd, ChartCommands.SelectToStart, ChartCommands.SelectToEnd, ChartCommands.SelectToStartOrMarker, ChartCommands.SelectToEndOrMarker, 
            ChartCommands.ShiftSelectionLeft, ChartCommands.ShiftSelectionRight, 
            ChartCommands.SwitchToPreviousDataSeries, ChartCommands.SwitchToNextDataSeries,
            ChartCommands.StoreView, ChartCommands.RestoreView
        };
        #endregion
    }
}
