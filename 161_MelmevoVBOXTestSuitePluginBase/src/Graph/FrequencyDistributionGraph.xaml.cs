/*
 * Connects a WPF frequency-distribution bar chart to its view model. When the chart loads, it
 * gives the view model zoom commands and a mode setter that swaps the chart's mouse bindings
 * between named resources. When the XY chart loads, it gives the view model delegates to add and
 * remove bar series. Adding and removing run on the application dispatcher, keep series sorted by
 * their Order value, pad existing series with zero-frequency captions so bars line up, and then
 * resize every bar. A BarSeries with no Tag is used as a placeholder whenever no real series is
 * present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Controls.Charts;
using QuaneniaSoftware.Windows.Controls.Charts.Primitives;
using Melmevo.Charts;
using Melmevo.Core.Win;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Interaction logic for FrequencyDistributionGraph.xaml
    /// </summary>
    public partial class FrequencyDistributionGraph : UserControl
    {
        public FrequencyDistributionGraph()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Precondition: the sender is a Chart whose DataContext is a
        /// FrequencyDistributionGraphViewModel. Each delegate captures this chart, so the view
        /// model's commands act on the chart that raised the latest Loaded event.
        /// </summary>
        private void Chart_Loaded(object sender, RoutedEventArgs e)
        {
            Chart mychart = sender as Chart;
            var vm = mychart.DataContext as FrequencyDistributionGraphViewModel;

            vm.ZoomInCommand = new MelmevoCommand(
                delegate(object parameter)
                {
                    double posX;
                    // A cursor position of zero is treated as having no cursor, so the zoom
                    // centres on the middle of the chart; for example, a chart 800 wide zooms
                    // about X = 400.
                    if (mychart.CursorLocalPosition == 0)
                    {
                        posX = mychart.ActualWidth / 2;
                    }
                    else
                    {
                        posX = mychart.CursorLocalPosition;
                    }

                    // The zoom scales only the X axis, by a factor of 1.25, around a point at half
                    // the chart's height.
                    ZoomArgs args = new ZoomArgs(ZoomOrientation.XAxis, Charts.ZoomDirection.ZoomIn, 1.25, new Point(posX, mychart.ActualHeight / 2));
                    ChartCommands.Zoom.Execute(args, mychart);
                },
                CanZoom);

            vm.ZoomOutCommand = new MelmevoCommand(
                delegate(object prm)
                {
                    double posX;
                    if (mychart.CursorLocalPosition == 0)
                    {
                        posX = mychart.ActualWidth / 2;
                    }
                    else
                    {
                        posX = mychart.CursorLocalPosition;
                    }

                    // Zoom out uses the same 1.25 factor and cursor rule as zoom in, so one step
                    // out reverses one step in at the same position.
                    ZoomArgs args = new ZoomArgs(ZoomOrientation.XAxis, Charts.ZoomDirection.ZoomOut, 1.25, new Point(posX, mychart.ActualHeight / 2));
                    ChartCommands.Zoom.Execute(args, mychart);
                },
                CanZoom);

            vm.ZoomResetCommand = new MelmevoCommand(
                delegate(object prm)
                {
                    // Reset calls ZoomOutFull instead of a stepped Zoom, so the factor of 0 and
                    // the origin point are not a step size.
                    ZoomArgs args = new ZoomArgs(ZoomOrientation.XAxis, Charts.ZoomDirection.ZoomOut, 0, new Point(0, 0));
                    ChartCommands.ZoomOutFull.Execute(args, mychart);
                },
                CanZoom);

            // Every mode uses Custom navigation and differs only in which InputBindingCollection
            // resource is loaded. Any mode other than ZoomX, ZoomXY and SelectRange falls back to
            // panning.
            vm.SetMode = delegate (eMouseLeftButtonGraphToolMode mode)
            {
                if (mode == eMouseLeftButtonGraphToolMode.ZoomX)
                {
                    mychart.MouseNavigationMode = MouseNavigationMode.Custom;
                    var zoomXDef = this.FindResource("ZoomXDefaultMouseNavigation") as InputBindingCollection;
                    mychart.CustomMouseNavigationBindings = zoomXDef;
                }
                else if (mode == eMouseLeftButtonGraphToolMode.ZoomXY)
                {
                    mychart.MouseNavigationMode = MouseNavigationMode.Custom;
                    var zoomXYDef = this.FindResource("BoxZoomDefaultMouseNavigation") as InputBindingCollection;
                    mychart.CustomMouseNavigationBindings = zoomXYDef;
                }
                else if (mode == eMouseLeftButtonGraphToolMode.SelectRange)
                {
                    mychart.MouseNavigationMode = MouseNavigationMode.Custom;
                    var selectRange = this.FindResource("SelectRangeDefaultMouseNavigation") as InputBindingCollection;
                    mychart.CustomMouseNavigationBindings = selectRange;
                }
                else
                {
                    mychart.MouseNavigationMode = MouseNavigationMode.Custom;
                    var panDef = this.FindResource("PanDefaultMouseNavigation") as InputBindingCollection;
                    mychart.CustomMouseNavigationBindings = panDef;
                }
            };
        }

        /// <summary>
        /// Always returns true, so the zoom commands are always enabled.
        /// </summary>
        private bool CanZoom(object parameter)
        {
            return true;
        }

        public void AddDataSeries(XYChart xyChart, FrequencyDistributionBarChartSeries series)
        {
            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(delegate
            {
                // Removes the untagged placeholder first, because the Order lookup below casts
                // every series Tag to FrequencyDistributionBarChartSeries.
                var foundSeries = xyChart.Series.FirstOrDefault(c => (c.Tag == null));
                if (foundSeries != null)
                {
                    xyChart.Series.Remove(foundSeries);
                }

                foreach (XYSeriesBase chartSeries in xyChart.Series)
                {
                    // The existing ItemsSource must be a List, because it is changed in place.
                    List<FrequencyDistributionBarChartItem> existingSeriesItems = (List<FrequencyDistributionBarChartItem>)chartSeries.ItemsSource;
                    // Any caption in the new series that an existing series lacks is added to that
                    // series with a Frequency of 0, so all series share captions. The new item
                    // goes before the first item with a larger SortOrderForCaption. Example:
                    // existing sort orders 1 and 3 plus a new caption with 2 gives a match at
                    // index 1, so the order becomes 1, 2, 3.
                    foreach (FrequencyDistributionBarChartItem itemToCreate in series.Items.Where(c => !existingSeriesItems.Any(d => (d.Caption == c.Caption))))
                    {
                        FrequencyDistributionBarChartItem itemToAdd = new FrequencyDistributionBarChartItem
                        {
                            Caption = itemToCreate.Caption,
                            Frequency = 0,
                            SortOrderForCaption = itemToCreate.SortOrderForCaption
                        };

                        var itemFoundWithLatestCaption = existingSeriesItems.Find(c => (c.SortOrderForCaption > itemToCreate.SortOrderForCaption));
                        if (itemFoundWithLatestCaption == null)
                        {
                            existingSeriesItems.Add(itemToAdd);
                        }
                        else
                        {
                            int index = existingSeriesItems.IndexOf(itemFoundWithLatestCaption);
                            existingSeriesItems.Insert(index, itemToAdd);
                        }
                    }
                }

                // The Tag keeps the source series, which is later used for ordering, for removal
                // by key and as the brush source.
                var dataBarSeries = new BarSeries
                {
                    Tag = series,
                    ItemsSource = series.Items,
                    XPath = "Caption",
                    YPath = "Frequency"
                };

                // Find series to insert before.
                var insertBefore = xyChart.Series.FirstOrDefault(c => ((FrequencyDistributionBarChartSeries)c.Tag).Order > series.Order);
                // Series are kept in ascending Order. Example: with existing orders 1 and 5, a
                // series with Order 3 is inserted before the one with 5. A series with the highest
                // Order is appended.
                if (insertBefore == null)
                {
                    xyChart.Series.Add(dataBarSeries);
                }
                else
                {
                    xyChart.Series.Insert(xyChart.Series.IndexOf(insertBefore), dataBarSeries);
                }

                // Axis titles bind to XAxisUnit and YAxisUnit on the chart's DataContext.
                xyChart.XAxes[0].SetBinding(XYAxisBase.TitleProperty, new System.Windows.Data.Binding("XAxisUnit"));

                xyChart.YAxes[0].SetBinding(XYAxisBase.TitleProperty, new System.Windows.Data.Binding("YAxisUnit"));

                // Y-axis labels get a fixed width of 25.
                Style style = new Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.WidthProperty, (double)25.0));
                xyChart.YAxes[0].LabelStyle = style;
                // Every bar is restyled, because its width depends on the new series count.
                ApplyBarStyle(xyChart, series, xyChart.Series.Count);
            });
        }

        public void RemoveDataSeries(XYChart xyChart, FrequencyDistributionBarChartSeries series)
        {
            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(delegate
            {
                // Series are matched by FrequencyResultKey, not by reference. Zero-frequency items
                // added to other series while padding are left in place.
                var foundSeries = xyChart.Series.FirstOrDefault(c => (((FrequencyDistributionBarChartSeries)c.Tag).FrequencyResultKey == series.FrequencyResultKey));
                if (foundSeries != null)
                {
                    xyChart.Series.Remove(foundSeries);

                }

                // If there are no series, then will need to blank the axis and create dummy series.
                if (xyChart.Series.Count == 0)
                {
                    // When the last series is removed, the titles are cleared and a placeholder is
                    // added, so the chart always keeps at least one series.
                    xyChart.XAxes[0].Title = string.Empty;
                    xyChart.YAxes[0].Title = string.Empty;
                    xyChart.Series.Add(new BarSeries());
                }

                ApplyBarStyle(xyChart, series, xyChart.Series.Count);
            });
        }

        /// <summary>
        /// Bar width comes from the control's width, not the chart's. Example: ActualWidth 900, 2
        /// series and 10 items give (900 − 100) / 2 = 400, then 400 / 10 = 40, halved to 20. The
        /// result never goes below 10.
        /// </summary>
        private void ApplyBarStyle(XYChart xyChart, FrequencyDistributionBarChartSeries series, int totalSeries)
        {
            if (xyChart.Series.Count == 0)
            {
                return;
            }

            int itemCount = series.Items.Count;
            double spacePerSeries = (this.ActualWidth - 100) / totalSeries;
            double availableWidthForEachItem = spacePerSeries / itemCount;
            availableWidthForEachItem = Math.Max(availableWidthForEachItem / 2, 10);

            // Each series gets its own style, and its background binds to the Brush of that
            // series' Tag.
            xyChart.Series.Cast<BarSeries>().ToList().ForEach(c =>
            {
                var style = new Style(typeof(Border));
                style.Setters.Add(new Setter(Border.BackgroundProperty, new System.Windows.Data.Binding("Brush") { Source = c.Tag }));
                style.Setters.Add(new Setter(MaxWidthProperty, availableWidthForEachItem));
                c.BarStyle = style;
            });
        }

        /// <summary>
        /// The delegates and the SizeChanged handler are set up only when the chart has no series.
        /// A later load, with series already present, therefore does not hook them again.
        /// </summary>
        private void XYChart_Loaded(object sender, RoutedEventArgs e)
        {
            XYChart chart = (XYChart)sender;
            if (chart.Series.Count == 0)
            {
                chart.Series.Add(new BarSeries());

                var vm = ((XYChart)sender).DataContext as FrequencyDistributionGraphViewModel;

                vm.AddBarGraphData = (s => this.AddDataSeries(chart, s));
                vm.RemoveBarGraphData = (s => this.RemoveDataSeries(chart, s));

                ((XYChart)sender).SizeChanged += delegate(object o, SizeChangedEventArgs a)
                {
                    // Adjust the size of the columns
                    if (vm.XYData.Count != 0)
                    {
                        // The item count of the first series is used for all series when the size
                        // changes.
                        this.ApplyBarStyle(chart, vm.XYData[0], vm.XYData.Count);
                    }
                };
            }
        }
    }
}
