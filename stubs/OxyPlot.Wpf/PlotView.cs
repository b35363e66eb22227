// Stand-in for OxyPlot.Wpf's PlotView: a control holding the plot model and controller (IPlotView), drawing nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        private IController controller;
        private PlotModel attachedModel;

        /// <summary>The plot shown.</summary>
        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>The controller of the mouse and keys (a default one until one is set).</summary>
        public IController Controller
        {
            get => controller ??= new PlotController();
            set => controller = value;
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => Controller;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>The tracker shown last (null when hidden).</summary>
        public TrackerHitResult CurrentTracker { get; private set; }

        public void HideTracker() => CurrentTracker = null;

        public void ShowTracker(TrackerHitResult trackerHitResult) => CurrentTracker = trackerHitResult;

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void InvalidatePlot(bool updateData = true)
        {
            if (Model is IPlotModel model)
            {
                model.Update(updateData);
            }
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        public void SetCursorType(CursorType cursorType)
        {
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            if (view.attachedModel is IPlotModel old)
            {
                old.AttachPlotView(null);
            }

            view.attachedModel = e.NewValue as PlotModel;
            if (view.attachedModel is IPlotModel model)
            {
                model.AttachPlotView(view);
            }
        }
    }
}
