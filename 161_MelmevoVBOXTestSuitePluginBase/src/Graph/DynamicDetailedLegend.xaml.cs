/*
 * Drives a detailed legend overlay for a chart view model. On load it installs the chart's legend
 * command and watches every left click in the host window. ShowLegend first assigns the active
 * data series to each session and region. When the overlay is hidden, it then positions and sizes
 * the overlay from the chart's own legend and toggles it. Clicks outside both legend kinds close
 * it again. activeDataSeriesCollection carries the last assigned collection between calls, and
 * parentWindow links Loaded to Unloaded.
 */
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Interaction logic for DynamicDetailedLegend.xaml
    /// </summary>
    public partial class DynamicDetailedLegend : UserControl
    {
        /// <summary>
        /// Window whose preview clicks are subscribed in Loaded; kept so Unloaded can detach the
        /// same handler from the same window.
        /// </summary>
        Window parentWindow;

        public DynamicDetailedLegend()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by ShowLegend from the counted legend rows times an estimated per-row height.
        /// </summary>
        public static readonly DependencyProperty DetailedLegendHeightProperty =
                DependencyProperty.Register("DetailedLegendHeight", typeof(double), typeof(DynamicDetailedLegend), new PropertyMetadata(0.0));

        public double DetailedLegendHeight
        {
            get { return (double)GetValue(DetailedLegendHeightProperty); }
            set { SetValue(DetailedLegendHeightProperty, value); }
        }

        public static readonly DependencyProperty DetailedLegendWidthProperty =
                DependencyProperty.Register("DetailedLegendWidth", typeof(double), typeof(DynamicDetailedLegend), new PropertyMetadata(0.0));
        /// <summary>
        /// Last non-null collection given to SetActiveDataSeries. It outlives the call, and
        /// ShowLegend prefers it over the zero-index collection when counting legend entries.
        /// </summary>
        DataSeriesCollection activeDataSeriesCollection;
        public double DetailedLegendWidth
        {
            get { return (double)GetValue(DetailedLegendWidthProperty); }
            set { SetValue(DetailedLegendWidthProperty, value); }
        }
        /// <summary>
        /// The chart legend's left edge in this control's coordinates, minus 10. It also serves as
        /// a binding source for the overlay's Canvas.Left.
        /// </summary>
        public static readonly DependencyProperty DetailedLegendPositionXProperty =
                DependencyProperty.Register("DetailedLegendPositionX", typeof(double), typeof(DynamicDetailedLegend), new PropertyMetadata(0.0));

        public double DetailedLegendPositionX
        {
            get { return (double)GetValue(DetailedLegendPositionXProperty); }
            set { SetValue(DetailedLegendPositionXProperty, value); }
        }

        /// <summary>
        /// Splits the collection's series among sessions and their regions. A series counts for a
        /// session when its SessionName equals the SessionKey and it is not UsedJustForlegend. A
        /// null collection returns at once, so earlier assignments and the stored collection stay
        /// as they were.
        /// </summary>
        private void SetActiveDataSeries(DataSeriesCollection activeDataSeries)
        {
            if (activeDataSeries == null)
            {
                return;
            }
            activeDataSeriesCollection = activeDataSeries;
            // A new list and dictionary are built for each session, so no series carries over from
            // one session to the next.
            foreach (var session in GraphVM.Sessions)
            {

                List<GraphDataSeries> activeSeries = new List<GraphDataSeries>();
                Dictionary<Guid, List<GraphDataSeries>> dicIdToGraphDataSeries = new Dictionary<Guid, List<GraphDataSeries>>();
                // A null MergeOrder sorts as 0. OrderBy is stable, so series with equal keys keep
                // collection order, and that order is the order inside each region list.
                foreach (GraphDataSeries series in activeDataSeriesCollection.OrderBy(c => c.MergeOrder == null ? 0 : c.MergeOrder))
                {
                    if (!series.UsedJustForlegend && series.SessionName == session.SessionKey)
                    {
                        if (session.Regions != null)
                        {
                            // A region matches when its Id, as a string, equals the series'
                            // SeriesKey. A series whose key matches no region falls through to the
                            // session-level list.
                            IGraphResult region = session.Regions.FirstOrDefault(c => c.Id.ToString() == series.SeriesKey);
                            if (region != null)
                            {
                                List<GraphDataSeries> listOfActiveseries;
                                if (dicIdToGraphDataSeries.ContainsKey(region.Id))
                                {
                                    listOfActiveseries = dicIdToGraphDataSeries[region.Id];
                                }
                                else
                                {
                                    listOfActiveseries = new List<GraphDataSeries>();
                                    dicIdToGraphDataSeries.Add(region.Id, listOfActiveseries);
                                }
                                listOfActiveseries.Add(series);
                                // Skips the session-level add, so each series lands in exactly one
                                // list.
                                continue;
                            }
                        }

                        activeSeries.Add(series);

                    }
                }

                // Every region is reassigned, and regions with no matching series get null, which
                // clears lists left from an earlier call.
                if (session.Regions != null)
                {
                    foreach (var region in session.Regions)
                    {
                        if (dicIdToGraphDataSeries.ContainsKey(region.Id))
                        {
                            region.GraphDataSeriesList = dicIdToGraphDataSeries[region.Id];
                        }
                        else
                        {
                            region.GraphDataSeriesList = null;
                        }
                    }
                }
                // Refreshed only after the lists are assigned, so visibility reflects the new
                // contents.
                session.Regions?.ForEach(c =>
                {
                    Region item = c as Region;
                    item?.RefreshDetailedLegendVisibilities();
                });
                session.GraphDataSeriesList = activeSeries;
            }

            // Session-level refresh runs after all sessions have their region and series lists
            // set.
            GraphVM.Sessions.ForEach(s =>
            {
                PluginLevelSessionInfo session = s as PluginLevelSessionInfo;
                session?.RefreshDetailedLegendVisibilities();
            });
        }

        public static readonly DependencyProperty DetailedLegendBackgroundProperty =
                DependencyProperty.Register("DetailedLegendBackground", typeof(System.Windows.Media.Brush), typeof(DynamicDetailedLegend), new PropertyMetadata(null));

        public System.Windows.Media.Brush DetailedLegendBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(DetailedLegendBackgroundProperty); }
            set { SetValue(DetailedLegendBackgroundProperty, value); }
        }
        /// <summary>
        /// Resolved from DataContext on every read: a PluginViewModelBase yields its GraphVM,
        /// otherwise the DataContext itself if it implements the interface, else null.
        /// </summary>
        IDynamicDetailedLegendSupportingChart GraphVM
        {
            get
            {
                if (this.DataContext is PluginViewModelBase)
                {
                    return ((PluginViewModelBase)this.DataContext).GraphVM;
                }
                else
                    return DataContext as IDynamicDetailedLegendSupportingChart;
            }
        }

        /// <summary>
        /// Toggles the overlay. A click whose source element carries a DataSeriesCollection uses
        /// that collection. With no source element, as on the command path, it uses the zero-index
        /// collection. Layout is computed only while the overlay is hidden, and the last line flips
        /// visibility, so a call while it is visible just hides it.
        /// </summary>
        public void ShowLegend(LegendItemClickedEventArgs args, DataSeriesCollection ZeroIndexSeriesCollection)
        {
            // If the element exists but its DataContext is not a collection, the active series
            // stay unchanged.
            FrameworkElement element = args?.OriginalSource as FrameworkElement;
            if (element != null)
            {
                DataSeriesCollection currentCollection = element.DataContext as DataSeriesCollection;
                if (currentCollection != null)
                {
                    SetActiveDataSeries(currentCollection);
                }

            }
            else
            {
                SetActiveDataSeries(ZeroIndexSeriesCollection);

            }
            if (!GraphVM.IsDetailedLegendVisible)
            {
                IDynamicDetailedLegendSupportingChart temp = GraphVM;
                GraphAreaViewModel graphArea = temp as GraphAreaViewModel;
                if (graphArea != null)
                {
                    graphArea.ZoomToolBarVisible = false;
                }

                Melmevo.Charts.Legend legend;
                if (args != null && args.OriginalSource is Melmevo.Charts.Legend)
                {
                    legend = (Melmevo.Charts.Legend)args.OriginalSource;
                }
                else
                {
                    // Without a clicked Legend, it takes the first Legend under the nearest Grid
                    // ancestor.
                    legend = this.FindVisualParent<Grid>(int.MaxValue).FindVisualChildren<Melmevo.Charts.Legend>(int.MaxValue, false).First();
                }
                double maxHeaderWidth = GraphVM.Sessions.Max(c => c.SuggestedHeaderWidth);
                Point legendPoint = legend.PointToScreen(new Point(0, 0));
                try
                {
                    // PointFromScreen throws when this control has no presentation source. It then
                    // returns before toggling, so visibility is left unchanged.
                    legendPoint = PointFromScreen(legendPoint);
                }
                catch
                {
                    return;
                }
                // Offsets the overlay 10 left and 2 below the legend's top-left corner.
                DetailedLegendPositionX = legendPoint.X - 10;
                Canvas.SetTop(detaileLegend, legendPoint.Y + 2);
                // Canvas.Left comes from SubtractConverter applied to DetailedLegendPositionX and
                // the overlay's own ActualWidth. It is re-evaluated when either changes, including
                // after the overlay is measured.
                MultiBinding multiBinding = new MultiBinding
                {
                    Converter = new SubtractConverter()
                };

                multiBinding.Bindings.Add(new Binding
                {
                    Path = new PropertyPath("DetailedLegendPositionX"),
                    Source = this
                });

                multiBinding.Bindings.Add(new Binding
                {
                    Path = new PropertyPath("ActualWidth"),
                    RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                });
                detaileLegend.SetBinding(Canvas.LeftProperty, multiBinding);
                // row counts text lines: one header per session plus its counted regions and
                // series. regionWidth adds 2 for each session with a visible selected region.
                double row = 0;
                double regionWidth = 0;

                // Widens by 50 when any plugin-level session shows child series under its header.
                if (temp.Sessions.Any(c => c is PluginLevelSessionInfo x && x.CanShowThisItemInDetailedLegend && x.CanShowChildDataSeriesInDetailedLegend))
                {
                    maxHeaderWidth += 50;
                }

                foreach (IGraphSession session in temp.Sessions)
                {

                    PluginLevelSessionInfo pluginLevel = session as PluginLevelSessionInfo;
                    // Sessions that opt out of the detailed legend add no rows or width.
                    if (pluginLevel != null && !pluginLevel.CanShowThisItemInDetailedLegend)
                        continue;
                    // There are three counting modes. Average-only counts selected average regions
                    // and their series. Whole-session counts selected non-aggregate regions and,
                    // for allowing plugin sessions, session series. Otherwise it counts selected
                    // visible regions and their series. Example (default mode): 2 selected regions
                    // with 3 series each gives 2 + 1 + 6 = 9 rows.
                    if (GraphVM.ShowAverageGraphOnly)
                    {
                        row += session.AverageRegions.Count(c => c.IsSelected) + 1;
                        int totalSeriesInRegion = session.AverageRegions.Where(r => r.IsSelected && (r is not Region x || (x.CanShowThisItemInDetailedLegend && x.CanShowChildDataSeriesInDetailedLegend))).Aggregate(0, (totalSeriesInRegion, region) =>
                        {
                            totalSeriesInRegion += region.GraphDataSeriesList.Count;
                            return totalSeriesInRegion;
                        });
                        row += totalSeriesInRegion;
                    }
                    else if (GraphVM.WholeSessionMode)
                    {
                        row += session.NonAggregateRegions.Count(c => c.IsSelected) + 1;
                        if (pluginLevel != null && pluginLevel.CanShowThisItemInDetailedLegend && pluginLevel.CanShowChildDataSeriesInDetailedLegend)
                            row += session.GraphDataSeriesList.Count;
                    }
                    else
                    {
                        row += session.Regions.Count(c => c.IsSelected && (c is not Region d || d.CanShowThisItemInDetailedLegend)) + 1;
                        int totalSeriesInRegion = session.Regions.Where(r => r.IsSelected && (r is not Region x || (x.CanShowThisItemInDetailedLegend && x.CanShowChildDataSeriesInDetailedLegend))).Aggregate(0, (totalSeriesInRegion, region) =>
                        {
                            totalSeriesInRegion += region.GraphDataSeriesList.Count;
                            return totalSeriesInRegion;
                        });
                        row += totalSeriesInRegion;
                    }
                    // Uses Regions in every mode, so width padding follows ordinary regions even
                    // when only averages are counted.
                    if (session.Regions.Count(c => c.IsSelected && (c is not Region x || x.CanShowThisItemInDetailedLegend)) != 0)
                    {
                        regionWidth += 2;
                    }

                }


                DataSeriesCollection countedCollection = activeDataSeriesCollection ?? ZeroIndexSeriesCollection;
                // Counts graph series not hidden from the legend whose GraphIndex equals the
                // counted collection's. No collection gives 0.
                int legendEntryCount = countedCollection == null ? 0 : temp.GraphData.Cast<GraphDataSeries>().Where(c => !c.IsHiddenFromLegend).Where(c => c.GraphIndex == countedCollection.GraphIndex).Count();
                // Estimates row height as legend height over its entry count, with Math.Max
                // guarding zero, plus 10%. Example: height 200 and 10 entries give 22. With row 9
                // and regionWidth 2, the height is 22 × 9 + 2 + 2 = 202.
                double maxSeriesCount = (legend.ActualHeight / Math.Max(1, legendEntryCount));
                maxSeriesCount *= 1.1;
                DetailedLegendHeight = (maxSeriesCount * row) + 2 + regionWidth;
                DetailedLegendWidth = maxHeaderWidth;
                // Clears the chart legend's selection and copies its background so the overlay
                // matches it.
                legend.SelectedValue = null;
                DetailedLegendBackground = legend.Background;
            }
            GraphVM.IsDetailedLegendVisible = !GraphVM.IsDetailedLegendVisible;

        }

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            GraphVM.LegendCommand = new Melmevo.Core.Win.MelmevoCommand(OnShowDetailedLegend, CanShowDetailedLegend);
            parentWindow = Window.GetWindow(this);
            parentWindow.PreviewMouseLeftButtonDown += Wn_PreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Closes the overlay on any left click outside both a chart Legend and a
        /// DetailedGraphLegend. A ribbon button bound to LegendCommand is exempt, so that button's
        /// own toggle decides the outcome instead of being preceded by a close.
        /// </summary>
        private void Wn_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // to overcome null, when clicked on an extrapolateLine
            if (element == null)
            {
                // Walks up logical parents through content elements until a FrameworkElement is
                // found, or the chain ends.
                FrameworkContentElement content = e.OriginalSource as FrameworkContentElement;
                while (content != null && element == null)
                {
                    element = content.Parent as FrameworkElement;
                    if (element == null)
                    {
                        content = content.Parent as FrameworkContentElement;
                    }
                }
            }
            if (element == null || (element.FindVisualParent<Melmevo.Charts.Legend>() == null && element.FindVisualParent<DetailedGraphLegend>() == null))
            {
                var ribbonButton = element.FindVisualParent<RibbonButton>();
                if (ribbonButton != null && ribbonButton.Command == GraphVM.LegendCommand)
                {
                    return;
                }
                GraphVM.IsDetailedLegendVisible = false;
            }
        }

        /// <summary>
        /// The command is enabled only when the view model resolves and has at least one session.
        /// </summary>
        private bool CanShowDetailedLegend(object parameter)
        {
            IDynamicDetailedLegendSupportingChart graphVM = GraphVM;
            return graphVM?.Sessions != null && graphVM.Sessions.Count != 0;
        }

        /// <summary>
        /// The command path has no click arguments, so ShowLegend falls back to the zero-index
        /// collection.
        /// </summary>
        private void OnShowDetailedLegend(object parameter)
        {
            IDynamicDetailedLegendSupportingChart graphVM = GraphVM;
            ShowLegend(null, graphVM.ZeroIndexSeriesCollection);
        }

        /// <summary>
        /// Detaches the handler added in Loaded and drops the window reference.
        /// </summary>
        private void mainControl_Unloaded(object sender, RoutedEventArgs e)
        {
            parentWindow.PreviewMouseLeftButtonDown -= Wn_PreviewMouseLeftButtonDown;
            parentWindow = null;
        }
    }
}
