/*
 * Configures the graph view's plot so that holding the left mouse button shows a tracker on the
 * first series' nearest data point, and unbinds the Left and Right arrow keys. The
 * TrackerManipulator below drives the mouse behaviour: Started runs Delta at once, Delta moves the
 * tracker while the button is held, and Completed hides it on release.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

using Melmevo.Maths;
using Melmevo.Utilities.Win;

namespace Melmevo.SatGen
{
    public partial class GraphsView : UserControl, IComponentConnector
    {
        public GraphsView()
        {
            InitializeComponent();
            GraphPlotView.Controller = new PlotController();
            GraphPlotView.Controller.UnbindMouseDown(OxyMouseButton.Left);
            // Each left-button press starts a new TrackerManipulator for that drag, in place of
            // the controller's default left-button binding.
            GraphPlotView.Controller.BindMouseDown(OxyMouseButton.Left, new DelegatePlotCommand<OxyMouseDownEventArgs>((view, controller, args) =>
                controller.AddMouseManipulator(view, new TrackerManipulator(view) { AxisPreference = AxisPreference.X, }, args)));
            GraphPlotView.Controller.UnbindKeyDown(OxyKey.Right, OxyModifierKeys.None);
            GraphPlotView.Controller.UnbindKeyDown(OxyKey.Left, OxyModifierKeys.None);
        }
    }
}

internal class TrackerManipulator : MouseManipulator
{
    public TrackerManipulator(IPlotView plotView) : base(plotView) { }

    /// <summary>
    /// Delta is called straight away so the tracker appears on the press itself, not only after the
    /// mouse first moves.
    /// </summary>
    public override void Started(OxyMouseEventArgs e)
    {
        base.Started(e);
        this.Delta(e);
    }

    public override void Delta(OxyMouseEventArgs e)
    {
        base.Delta(e);
        e.Handled = true;

        var m = this.PlotView.ActualModel;
        if (m == null)
        { 
            return;
        }
        // A position outside the plot area returns early and leaves any tracker already shown
        // unchanged.
        if (!m.PlotArea.Contains(e.Position.X, e.Position.Y))
        { 
            return;
        }

        // Only the first series is searched, and the false argument asks for the nearest actual
        // data point rather than an interpolated one.
        var series = this.PlotView.ActualModel.Series.FirstOrDefault();
        if (series == null)
        {
            return;
        }

        var tr = series.GetNearestPoint(e.Position, false);
        if (tr != null)
        {
            tr.PlotModel = this.PlotView.ActualModel;
            this.PlotView.ShowTracker(tr);
            this.PlotView.ActualModel.RaiseTrackerChanged(tr);
        }
    }
    public override void Completed(OxyMouseEventArgs e)
    {
        base.Completed(e);
        e.Handled = true;
        this.PlotView.HideTracker();
        // Raising TrackerChanged with null tells listeners the tracker is gone; the
        // null-conditional skips this when no model is attached.
        this.PlotView.ActualModel?.RaiseTrackerChanged(null);
    }
}
