/*
 * Plots live channel data onto a WriteableBitmap, with a time tick bar below the plot, a value
 * tick bar to its left and a legend row above. The visual tree is built once on the first
 * SizeChanged, and the bitmap is sized to the plot border whenever that border resizes. Invoking
 * StartStopCommand with true empties every queue and starts a 100 ms threading timer whose
 * callback hands Draw to the control's dispatcher; false, Unloaded or dispatcher shutdown disposes
 * the timer. Points holds one data queue per legend entry, added and removed as LegendList
 * changes, and Draw pairs the two lists by index. Each Draw trims the queues to XMaxRange, finds
 * shared x and y ranges, configures both tick bars, draws one polyline per queue and caches the y
 * bounds for GetYBounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melmevo.WPF.Utilities;
using System.Collections.ObjectModel;
using Melmevo.Core.Win;
using System.Threading;

namespace Melmevo.WPF.Controls
{
    public class RealTimeFastChart : UserControl
    {
        /// <summary>
        /// Root layout with three rows (legend, plot, x axis) and two columns (y axis, plot).
        /// </summary>
        private Grid myGrid;
        private Image mainImage;
        /// <summary>
        /// Sized to the plot border in whole pixels; it stays null until that border has a nonzero
        /// size, and until then Draw returns immediately.
        /// </summary>
        private WriteableBitmap writeableBmp;
        private HorizontalMapTickBar xAxisScale;
        private VerticalMapTickBar yAxisScale;
        private Border brd;
        /// <summary>
        /// Drawing bounds are the y range actually used for the last plot, after fixed limits and
        /// the widening applied to a flat range; data bounds are the raw minimum and maximum over
        /// all queues. Draw writes all four at its end and GetYBounds reads them.
        /// </summary>
        private double? overallDrawingYMin;
        private double? overallDrawingYMax;
        private double? overallDataYMin;
        private double? overallDataYMax;
        public static readonly DependencyProperty LegendListProperty = DependencyProperty.Register("LegendList", typeof(ObservableCollection<RealTimeFastChartLegend>), typeof(RealTimeFastChart), new PropertyMetadata(null));
        public static readonly DependencyProperty StartStopCommandProperty = DependencyProperty.Register("StartStopCommand", typeof(Melmevo.Core.MelmevoCommand), typeof(RealTimeFastChart));
        public static readonly DependencyProperty ListeningStartedProperty = DependencyProperty.Register("ListeningStarted", typeof(bool), typeof(RealTimeFastChart));
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(List<RealTimeFastChartDataQueue>), typeof(RealTimeFastChart));
        /// <summary>
        /// NaN, the default, means no fixed limit, so Draw fits this end of the axis to the data.
        /// </summary>
        public static readonly DependencyProperty YAxisMinValueProperty = DependencyProperty.Register("YAxisMinValue", typeof(double), typeof(RealTimeFastChart), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty YAxisMaxValueProperty = DependencyProperty.Register("YAxisMaxValue", typeof(double), typeof(RealTimeFastChart), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty LegendBrushProperty = DependencyProperty.Register("LegendBrush", typeof(Brush), typeof(RealTimeFastChart), new PropertyMetadata(null));
        public static readonly DependencyProperty LegendTextProperty = DependencyProperty.Register("LegendText", typeof(string), typeof(RealTimeFastChart), new PropertyMetadata(null));
        public static readonly DependencyProperty YAxisCaptionProperty = DependencyProperty.Register("YAxisCaption", typeof(string), typeof(RealTimeFastChart), new PropertyMetadata(null));
        public static readonly DependencyProperty XAxisCaptionProperty = DependencyProperty.Register("XAxisCaption", typeof(string), typeof(RealTimeFastChart), new PropertyMetadata(null));
        /// <summary>
        /// Zero, the default, turns trimming off; otherwise it is the widest span of X each queue
        /// may cover before its oldest points are dropped.
        /// </summary>
        public static readonly DependencyProperty XMaxRangeProperty = DependencyProperty.Register("XMaxRange", typeof(double), typeof(RealTimeFastChart), new PropertyMetadata(0.0));
        private const double VerticalDrawingEmptySpaceAtTopInPixels = 0;
        /// <summary>
        /// GetCanvasPoints subtracts these margins from the image size, so the newest point lands 5
        /// px short of the right edge.
        /// </summary>
        private const double HorizontalDrawingEmptySpaceAtRightInPixels = 5;

        /// <summary>
        /// Only wires events here; the child elements are created in RealTimeFastChart_SizeChanged,
        /// so the axis, border and image fields stay null until the control is first sized.
        /// </summary>
        public RealTimeFastChart()
        {
            Loaded += RealTimeFastChart_Loaded;
            Unloaded += RealTimeFastChart_Unloaded;
            SizeChanged += RealTimeFastChart_SizeChanged;
        }

        /// <summary>
        /// Stops the timer and clears the flag, so a bound view sees listening end when the control
        /// leaves the tree.
        /// </summary>
        private void RealTimeFastChart_Unloaded(object sender, RoutedEventArgs e)
        {
            StopDrawing();
            ListeningStarted = false;
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            StopDrawing();
        }

        /// <summary>
        /// Used by every stop path, so the shutdown handler is detached and the timer disposed
        /// together.
        /// </summary>
        private void StopDrawing()
        {
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;

            StopTimer();
        }

        /// <summary>
        /// Can be called repeatedly; once the timer is disposed and nulled, a further call does
        /// nothing.
        /// </summary>
        private void StopTimer()
        {
            myTimer?.Dispose();
            myTimer = null;
        }

        /// <summary>
        /// The hit test uses yAxisScale's own coordinates and is exclusive at 0 but inclusive at
        /// the far edge. The ratio is 0 at the bottom and 1 at the top; for example, a height of
        /// 200 and Y = 50 give 1 − 0.25 = 0.75. Outside the bar the ratio stays −1 and the method
        /// returns false.
        /// </summary>
        public bool IsOnYAxis(MouseEventArgs e, out double mousePositionRatioOnYAxis)
        {
            Point locationOnXAxisScaleBox = e.GetPosition(yAxisScale);
            mousePositionRatioOnYAxis = -1;
            bool result = locationOnXAxisScaleBox.X <= yAxisScale.ActualWidth && locationOnXAxisScaleBox.X > 0 &&
                                locationOnXAxisScaleBox.Y <= yAxisScale.ActualHeight && locationOnXAxisScaleBox.Y > 0;
            if (result)
            {
                mousePositionRatioOnYAxis = 1.0 - locationOnXAxisScaleBox.Y / yAxisScale.ActualHeight;
            }

            return result;
        }

        /// <summary>
        /// Reports the values cached by the last Draw. They are null before the first Draw; when no
        /// queue has data, the drawing bounds still carry any fixed YAxisMinValue or YAxisMaxValue
        /// and the data bounds are null.
        /// </summary>
        public void GetYBounds(out double? yMaxInDrawing, out double? yMinInDrawing, out double? yMaxInData, out double? yMinInData)
        {
            yMaxInDrawing = overallDrawingYMax;
            yMinInDrawing = overallDrawingYMin;
            yMaxInData = overallDataYMax;
            yMinInData = overallDataYMin;
        }

        /// <summary>
        /// Same bounds test as IsOnYAxis, against xAxisScale, with no ratio.
        /// </summary>
        public bool IsOnXAxis(MouseEventArgs e)
        {
            Point locationOnXAxisScaleBox = e.GetPosition(xAxisScale);
            return locationOnXAxisScaleBox.X <= xAxisScale.ActualWidth && locationOnXAxisScaleBox.X > 0 &&
                                locationOnXAxisScaleBox.Y <= xAxisScale.ActualHeight && locationOnXAxisScaleBox.Y > 0;
        }

        /// <summary>
        /// Overwrites any earlier local values of Points and LegendList with fresh empty
        /// collections. The change handler is attached only to this new LegendList, so assigning
        /// another collection later leaves Points out of step.
        /// </summary>
        private void RealTimeFastChart_Loaded(object sender, RoutedEventArgs e)
        {
            Points = new List<RealTimeFastChartDataQueue>();
            LegendList = new ObservableCollection<RealTimeFastChartLegend>();
            foreach (RealTimeFastChartLegend item in LegendList)
            {
                RealTimeFastChartDataQueue newItem = new RealTimeFastChartDataQueue(item.ChannelKey, item.GroupId);
                Points.Add(newItem);
            }
            // From here on, every legend item added or removed adds or removes its data queue.
            LegendList.CollectionChanged += LegendList_CollectionChanged;

            StartStopCommand = new MelmevoCommand(OnStartStop, CanStartStop);
        }

        private bool CanStartStop(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter must be a boxed bool; null or any other type makes the unboxing cast
        /// throw.
        /// </summary>
        private void OnStartStop(object parameter)
        {
            if ((bool)parameter)
            {
                ListeningStarted = true;
                // Queues are emptied rather than replaced, so their pairing with LegendList by
                // index is kept.
                Points.ForEach(p => p.Clear());
                
                // Removing before adding leaves exactly one subscription, however many times start
                // is invoked.
                Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
                Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

                // First tick after 100 ms, then every 100 ms until StopTimer disposes it. Starting
                // again while already running disposes the old timer before replacing it.
                StopTimer();
                myTimer = new Timer(TimerCallBack, null, 100, 100);
            }
            else
            {
                StopDrawing();

                ListeningStarted = false;
            }
        }

        private Timer myTimer;

        /// <summary>
        /// Runs on a thread-pool thread, while Draw touches WPF objects and the bitmap, so it is
        /// not called directly here.
        /// </summary>
        private void TimerCallBack(object state)
        {
            // Schedule the method to be called on the main thread.
            bool timerNoLongerRequired = !Helper.TryInvokeOnOwningDispatcher(this, new Action(Draw));

            // A false result from the helper is taken as the end of drawing, and the timer
            // disposes itself from within its own callback.
            if (timerNoLongerRequired)
            {
                StopTimer();
            }
        }

        /// <summary>
        /// Builds the legend row: an ItemsControl bound to this control's LegendList and laid out
        /// in a WrapPanel. Each item is rendered through the template below.
        /// </summary>
        private Border CreateLegendBlock()
        {
            Border backingBorder = new Border
            {
                Background = Brushes.White
            };

            ValueConverterGroup valueConverter = new ValueConverterGroup();
            valueConverter.Converters.Add(new NullOrEmptyToBoolConverter());
            valueConverter.Converters.Add(new BoolToVisibilityConverter());

            ItemsControl itemsControl = new ItemsControl
            {
                ItemsPanel = new ItemsPanelTemplate { VisualTree = new FrameworkElementFactory(typeof(WrapPanel)) }
            };

            // Source is set explicitly because the block's DataContext is not this control.
            itemsControl.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("LegendList")
            {
                Source = this
            });

            // The item template is a grid with three auto-width columns and one auto row. The
            // colour button stays in the default column 0, and the caption and value take columns
            // 1 and 2.
            FrameworkElementFactory gridHolder = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory columnDefinition = new FrameworkElementFactory(typeof(ColumnDefinition));
            columnDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Auto));

            gridHolder.AppendChild(columnDefinition);
            FrameworkElementFactory columnDefinition2 = new FrameworkElementFactory(typeof(ColumnDefinition));
            columnDefinition2.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Auto));

            gridHolder.AppendChild(columnDefinition2);
            FrameworkElementFactory columnDefinition3 = new FrameworkElementFactory(typeof(ColumnDefinition));
            columnDefinition3.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Auto));

            gridHolder.AppendChild(columnDefinition3);
            FrameworkElementFactory rowDefinition = new FrameworkElementFactory(typeof(RowDefinition));
            rowDefinition.SetValue(RowDefinition.HeightProperty, new GridLength(1, GridUnitType.Auto));

            gridHolder.AppendChild(rowDefinition);
            FrameworkElementFactory colourButton = new FrameworkElementFactory(typeof(Button));
            colourButton.SetValue(WidthProperty, 10.0);
            colourButton.SetValue(HeightProperty, 10.0);
            colourButton.SetValue(MarginProperty, new Thickness(5, 1, 1, 1));
            // These bindings have no Source, so they resolve against each RealTimeFastChartLegend
            // item, which is the template's DataContext.
            colourButton.SetBinding(BackgroundProperty, new Binding("LegendBrush"));
            colourButton.SetBinding(ButtonBase.CommandProperty, new Binding("ChangeColourCommand"));

            gridHolder.AppendChild(colourButton);

            FrameworkElementFactory description = new FrameworkElementFactory(typeof(TextBlock));
            description.SetValue(MarginProperty, new Thickness(5, 1, 5, 1));
            description.SetBinding(TextBlock.TextProperty, new Binding("LegendCaption"));
            description.SetValue(Grid.ColumnProperty, 1);
            gridHolder.AppendChild(description);

            FrameworkElementFactory value = new FrameworkElementFactory(typeof(TextBlock));
            value.SetValue(MarginProperty, new Thickness(5, 1, 5, 1));
            value.SetBinding(TextBlock.TextProperty, new Binding("LegendValue"));
            value.SetValue(Grid.ColumnProperty, 2);
            gridHolder.AppendChild(value);

            DataTemplate dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = gridHolder;
            itemsControl.ItemTemplate = dataTemplate;

            backingBorder.Child = itemsControl;
            backingBorder.BorderBrush = SystemColors.ActiveBorderBrush;
            backingBorder.BorderThickness = new Thickness(0);

            return backingBorder;
        }

        private void RealTimeFastChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Guarded by mainImage so the tree is built only once; later size changes are handled
            // by Brd_SizeChanged on the plot border.
            if (mainImage == null)
            {
                myGrid = new Grid();

                //Row 0 is the legend
                myGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });
                myGrid.RowDefinitions.Add(new RowDefinition());
                myGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                myGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });
                myGrid.ColumnDefinitions.Add(new ColumnDefinition());

                //Border to row 1, column 1
                brd = new Border();

                Grid.SetColumn(brd, 1);
                Grid.SetRow(brd, 1);

                brd.BorderBrush = Brushes.DarkGray;
                brd.BorderThickness = new Thickness(0, 0, 0, 0);

                //Set up my image
                mainImage = new Image();
                brd.Child = mainImage;
                // Bitmap allocation is tied to the plot border rather than the whole control, so
                // the bitmap matches the area left after the axes and legend take their auto
                // sizes.
                brd.SizeChanged += Brd_SizeChanged;

                //Border to row 2, column 1
                Border brdx = new Border();
                brdx.BorderBrush = Brushes.DarkGray;
                brdx.BorderThickness = new Thickness(0, 1, 0, 0);
                // The 5 px right margin makes the x tick bar as wide as the span GetCanvasPoints
                // maps X onto, so ticks line up with plotted points.
                brdx.Margin = new Thickness(0, 0, 5, 0);

                Grid.SetColumn(brdx, 1);
                Grid.SetRow(brdx, 2);

                xAxisScale = new HorizontalMapTickBar();
                xAxisScale.Height = 20;
                xAxisScale.IsUtcTime = true;
                xAxisScale.UnitText = null;
                xAxisScale.DrawTicks = true;

                brdx.Child = xAxisScale;

                //Border to row 1, column 0
                Border brdy = new Border();
                brdy.BorderBrush = Brushes.DarkGray;
                brdy.BorderThickness = new Thickness(0, 0, 1, 0);
                brdy.Margin = new Thickness(0, 0, 0, 0);

                // Column is left at its default of 0, the auto-width column to the left of the
                // plot.
                Grid.SetRow(brdy, 1);

                yAxisScale = new VerticalMapTickBar();
                yAxisScale.MinWidth = 20;
                yAxisScale.DrawTicks = true;
                yAxisScale.UnitText = null;
                brdy.Child = yAxisScale;

                //border for the legend
                Border legendBlock = CreateLegendBlock();
                Grid.SetRow(legendBlock, 0);
                Grid.SetColumn(legendBlock, 0);
                Grid.SetColumnSpan(legendBlock, 2);
                legendBlock.Margin = new Thickness(0, 5, 0, 0);
                legendBlock.HorizontalAlignment = HorizontalAlignment.Center;

                myGrid.Children.Add(brd);
                myGrid.Children.Add(brdx);
                myGrid.Children.Add(brdy);
                myGrid.Children.Add(legendBlock);
                // Sets the grid as this UserControl's content.
                AddChild(myGrid);
            }
        }

        private void Brd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Zero-size layout passes are ignored, so the previous bitmap is kept.
            if (brd.ActualHeight == 0 || brd.ActualWidth == 0)
            {
                return;
            }

            // Sizes are truncated to whole pixels; for example, 300.6 × 200.2 becomes 300 × 200. A
            // width such as 0.5 passes the zero check but truncates to 0, so Math.Max raises it to
            // 1. When the size is unchanged, the existing bitmap is only cleared.
            if (writeableBmp == null || writeableBmp.Width != (int)brd.ActualWidth || writeableBmp.Height != (int)brd.ActualHeight)
            {
                writeableBmp = BitmapFactory.New(Math.Max((int)brd.ActualWidth, 1), Math.Max((int)brd.ActualHeight, 1));
            }
            else
            {
                writeableBmp.Clear();
            }
            mainImage.Source = writeableBmp;
        }

        /// <summary>
        /// A removed legend item drops the first queue matching both its ChannelKey and GroupId.
        /// Each added item appends a new empty queue to the end of Points.
        /// </summary>
        private void LegendList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (RealTimeFastChartLegend item in e.OldItems.Cast<RealTimeFastChartLegend>())
                {
                    RealTimeFastChartDataQueue oldItem = Points.Find(c => c.ChannelKey == item.ChannelKey && c.GroupId == item.GroupId);
                    if (oldItem != null)
                    {
                        Points.Remove(oldItem);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (RealTimeFastChartLegend item in e.NewItems.Cast<RealTimeFastChartLegend>())
                {
                    RealTimeFastChartDataQueue newItem = new RealTimeFastChartDataQueue(item.ChannelKey, item.GroupId);
                    Points.Add(newItem);
                }
            }
        }

        public ObservableCollection<RealTimeFastChartLegend> LegendList
        {
            get => (ObservableCollection<RealTimeFastChartLegend>)GetValue(LegendListProperty);
            set => SetValue(LegendListProperty, value);
        }

        public Melmevo.Core.MelmevoCommand StartStopCommand
        {
            get => (Melmevo.Core.MelmevoCommand)GetValue(StartStopCommandProperty);
            set => SetValue(StartStopCommandProperty, value);
        }

        public bool ListeningStarted
        {
            get => (bool)GetValue(ListeningStartedProperty);
            set => SetValue(ListeningStartedProperty, value);
        }

        public List<RealTimeFastChartDataQueue> Points
        {
            get => (List<RealTimeFastChartDataQueue>)GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }

        public double YAxisMinValue
        {
            get => (double)GetValue(YAxisMinValueProperty);
            set => SetValue(YAxisMinValueProperty, value);
        }

        public double YAxisMaxValue
        {
            get => (double)GetValue(YAxisMaxValueProperty);
            set => SetValue(YAxisMaxValueProperty, value);
        }

        public Brush LegendBrush
        {
            get => (Brush)GetValue(LegendBrushProperty);
            set => SetValue(LegendBrushProperty, value);
        }

        public string LegendText
        {
            get => (string)GetValue(LegendTextProperty);
            set => SetValue(LegendTextProperty, value);
        }

        public string YAxisCaption
        {
            get => (string)GetValue(YAxisCaptionProperty);
            set => SetValue(YAxisCaptionProperty, value);
        }

        public string XAxisCaption
        {
            get => (string)GetValue(XAxisCaptionProperty);
            set => SetValue(XAxisCaptionProperty, value);
        }
    
        public double XMaxRange
        {
            get => (double)GetValue(XMaxRangeProperty);
            set => SetValue(XMaxRangeProperty, value);
        }

        /// <summary>
        /// Maps data to bitmap pixels linearly, inverting Y because bitmap rows grow downward. For
        /// example, with xmin 10, xmax 20 and an image width of 205 (200 after the margin), X = 15
        /// maps to 100; with ymin 0, ymax 50 and height 100, Y = 10 maps to 100 − 20 = 80.
        /// </summary>
        private List<(double X, double Y)> GetCanvasPoints(RealTimeFastChartDataQueue points, double ymin, double ymax, double xmin, double xmax)
        {
            var xwidth = xmax - xmin;
            var ywidth = ymax - ymin;

            double controlWidth = mainImage.ActualWidth - HorizontalDrawingEmptySpaceAtRightInPixels;
            double controlHeight = mainImage.ActualHeight - VerticalDrawingEmptySpaceAtTopInPixels;

            var canvasPts = from c in points
                            select ((c.X - xmin) / xwidth * controlWidth,
                                 0 + controlHeight - (c.Y - ymin) / ywidth * controlHeight);

            return canvasPts.ToList();
        }

        /// <summary>
        /// Empties each queue but keeps the queue objects, so they stay paired with the legend
        /// entries.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i].Clear();
            }
        }

        /// <summary>
        /// The first pass trims each queue and gathers the x and y ranges over all of them. The
        /// tick bars are then set, and a second pass plots each queue against those shared ranges.
        /// </summary>
        private void Draw()
        {
            if (writeableBmp == null)
            {
                return;
            }

            writeableBmp.Clear();

            // Fixed axis limits seed the drawing range; where a limit is NaN, the range starts
            // unset and is fitted to the data.
            double? overallMinimumYValueInDrawing = !Double.IsNaN(YAxisMinValue) ? (double?)YAxisMinValue : null;
            double? overallMaximumYValueInDrawing = !Double.IsNaN(YAxisMaxValue) ? (double?)YAxisMaxValue : null;

            double? overallMinimumYValueInData = null;
            double? overallMaximumYValueInData = null;

            double? overallMinimumDateTimeInDrawing = null;

            double? maximumX = null;

            // Preset to the fixed limits so that, when no queue has data, GetYBounds still reports
            // them.
            double? yMinAxis = !Double.IsNaN(YAxisMinValue) ? (double?)YAxisMinValue : null;
            double? yMaxAxis = !Double.IsNaN(YAxisMaxValue) ? (double?)YAxisMaxValue : null;

            for (int index = 0; index < Points.Count; index++)
            {
                RealTimeFastChartDataQueue points = Points[index];

                if (points == null || points.Count == 0)
                {
                    continue;
                }

                //Remove any values that are out of range
                if (XMaxRange != 0)
                {
                    points.TryPeek(out var firstPoint);
                    //Find the X max
                    points.TryPeekLast(out var latestPt);
                    if (latestPt != null)
                    {
                        while (points.Count > 1 && latestPt.Value.X - firstPoint.X > XMaxRange)
                        {
                            points.TryDequeue(out _);
                            points.TryPeek(out firstPoint);
                        }
                    }
                }


                // The first point is taken as this queue's smallest X and the last as its largest,
                // so points must be enqueued in increasing X.
                points.TryPeek(out var minimumOfAllPointsInFirstLine);
                points.TryPeekLast(out var maximumOfAllPointsInLastLine);
                
                if (maximumOfAllPointsInLastLine == null)
                {
                    continue;
                }

                if (overallMinimumDateTimeInDrawing == null || minimumOfAllPointsInFirstLine.X < overallMinimumDateTimeInDrawing.Value)
                {
                    overallMinimumDateTimeInDrawing = minimumOfAllPointsInFirstLine.X;
                }

                if (maximumX == null || maximumOfAllPointsInLastLine.Value.X > maximumX.Value)
                {
                    maximumX = maximumOfAllPointsInLastLine.Value.X;
                }

                // The data range is always widened by this queue; the drawing range only at an end
                // that has no fixed limit.
                double minimumYValueForThisChannel = points.MinY();
                double maximumYValueForThisChannel = points.MaxY();

                overallMinimumYValueInData = overallMinimumYValueInData != null ? Math.Min(minimumYValueForThisChannel, overallMinimumYValueInData.Value) : minimumYValueForThisChannel;
                overallMaximumYValueInData = overallMaximumYValueInData != null ? Math.Max(maximumYValueForThisChannel, overallMaximumYValueInData.Value) : maximumYValueForThisChannel;

                if (Double.IsNaN(YAxisMinValue))
                {
                    overallMinimumYValueInDrawing = overallMinimumYValueInDrawing != null ? Math.Min(minimumYValueForThisChannel, overallMinimumYValueInDrawing.Value) : minimumYValueForThisChannel;
                }

                if (Double.IsNaN(YAxisMaxValue))
                {
                    overallMaximumYValueInDrawing = overallMaximumYValueInDrawing != null ? Math.Max(maximumYValueForThisChannel, overallMaximumYValueInDrawing.Value) : maximumYValueForThisChannel;
                }
            }

            if (overallMinimumDateTimeInDrawing != null && maximumX != null)
            {
                xAxisScale.LeftXPositionInMap = overallMinimumDateTimeInDrawing.Value;
                xAxisScale.RightXPositionInMap = maximumX.Value;

                double totalDuration = xAxisScale.RightXPositionInMap - xAxisScale.LeftXPositionInMap;
                // One major tick per 80 px of axis width, with the unit floored to a whole number.
                // For example, a width of 400 gives 5 ticks, and a span of 23 gives floor(4.6) =
                // 4. A span shorter than the tick count floors to 0 and is raised to 1.
                int axisElementCount = (int)(xAxisScale.ActualWidth / 80); //One element per 80 pixels of width
                double seconds = Math.Floor(totalDuration / axisElementCount);

                if (seconds <= 0)
                {
                    seconds = 1;
                }

                xAxisScale.UnitWidth = seconds;

                // Half-unit minor ticks are used only when the unit is at least 2, so a unit of 4
                // gets minor ticks at 2; otherwise minor ticks are turned off with NaN.
                if (seconds >= 2)
                {
                    xAxisScale.SmallUnitWidth = seconds / 2;
                }
                else
                {
                    xAxisScale.SmallUnitWidth = double.NaN;
                }

                xAxisScale.Refresh();
            }

            // Plotting needs both y ends and an x range. With no data at all, x stays unset and
            // nothing is drawn, even when both y limits are fixed.
            if (overallMinimumYValueInDrawing != null && overallMaximumYValueInDrawing != null && overallMinimumDateTimeInDrawing != null && maximumX != null)
            {
                yMinAxis = overallMinimumYValueInDrawing;
                yMaxAxis = overallMaximumYValueInDrawing;

                // A zero-height range, from a flat signal or equal fixed limits, is widened by 0.5
                // each side so scaling never divides by zero; for example, all Y = 3 gives 2.5 to
                // 3.5.
                if (yMinAxis == yMaxAxis)
                {
                    yMinAxis = overallMinimumYValueInDrawing - 0.5;
                    yMaxAxis = overallMaximumYValueInDrawing + 0.5;
                }

                yAxisScale.BottomYPositionInMap = yMinAxis.Value;
                yAxisScale.TopYPositionInMap = yMaxAxis.Value;

                double yTotalDelta = yMaxAxis.Value - yMinAxis.Value;
                // One y tick per 25 px before rounding; for example, a range of 100 on a 250 px
                // bar gives 10 ticks and an interval of 10, which GetNearestGridUnit then adjusts.
                int yAxisElementCount = (int)(yAxisScale.ActualHeight / 25);
                double yInterval = yTotalDelta / yAxisElementCount;
                yInterval = yInterval.GetNearestGridUnit();
                yAxisScale.UnitHeight = yInterval;
                yAxisScale.SmallUnitHeight = yInterval / 2.0;
                yAxisScale.Refresh();

                // The colour comes from LegendList at the same index, so both lists must be the
                // same length and in the same order, and each LegendBrush must be a
                // SolidColorBrush for the cast to succeed.
                for (int index = 0; index < Points.Count; index++)
                {
                    RealTimeFastChartDataQueue points = Points[index];
                    points.TryPeekLast(out var lineToDraw);

                    if (points.Count == 0 || lineToDraw == null)
                    {
                        continue;
                    }

                    List<(double x, double y)> canvasPoints = GetCanvasPoints(points, yMinAxis.Value, yMaxAxis.Value, overallMinimumDateTimeInDrawing.Value, maximumX.Value);
                    // Flattened to x0, y0, x1, y1, … with each coordinate truncated to an int, the
                    // layout DrawPolyline takes.
                    int[] drawingPoints = new int[canvasPoints.Count * 2];
                    int i = 0;
                    foreach ((double x, double y) item in canvasPoints)
                    {
                        drawingPoints[i * 2] = (int)item.x;
                        drawingPoints[(i * 2) + 1] = (int)item.y;
                        i++;
                    }
                    writeableBmp.DrawPolyline(drawingPoints, ((SolidColorBrush)LegendList[index].LegendBrush).Color, LineDrawingMode.Bresenham, 1);
                }
            }

            // Stored after plotting; when no queue has data, these keep the fixed limits, or null
            // where no limit is set.
            overallDrawingYMax = yMaxAxis;
            overallDrawingYMin = yMinAxis;

            overallDataYMax = overallMaximumYValueInData;
            overallDataYMin = overallMinimumYValueInData;
        }
    }
}
