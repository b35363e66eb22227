/*
 * Hosts one chart with its legend, zoom buttons, context menu and an export legend, and links them
 * to a GraphAreaViewModel. The view model is taken either directly from DataContext or from a
 * PluginViewModelBase's GraphVM. When the chart loads, the control hands the view model delegates
 * for zooming, sample stepping, snapshots, mouse modes, selection and disposal, so the view model
 * can drive the chart without holding a reference to it. Keyboard shortcuts are switched on and
 * off by messenger messages, which are registered on Loaded and unregistered on Unloaded.
 * Screenshots temporarily swap the live legend and cursor for an export legend, then restore the
 * bindings they replaced.
 */
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.UI.Common.Helpers;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Legend = Melmevo.Charts.Legend;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using CommonFunctions = Melmevo.VBOXTestSuite.PluginBase.CommonFunctions;
using Button = System.Windows.Controls.Button;
using KeyboardNavigationMode = Melmevo.Charts.KeyboardNavigationMode;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    internal partial class SingleGraph : UserControl
    {
        /// <summary>
        /// Holds the "VBTSKeyboardShortcuts" resource, looked up once in the constructor; it is
        /// cast to InputBindingCollection each time shortcuts are enabled, so that resource must be
        /// of that type or the cast throws.
        /// </summary>
        object vbtsChartShortCuts;

        /// <summary>
        /// Registers CursorLocalPositionChanged as the change callback, so every new cursor X value
        /// recomputes ZoomToolBarPositionX; the default is 0.
        /// </summary>
        public static readonly DependencyProperty CursorPositionXProperty = DependencyProperty.Register("CursorPositionX", typeof(double), typeof(SingleGraph), new PropertyMetadata(0d, CursorLocalPositionChanged));

        /// <summary>
        /// Has no change callback; in this file its value is written by CursorLocalPositionChanged.
        /// </summary>
        public static readonly DependencyProperty ZoomToolBarPositionXProperty = DependencyProperty.Register("ZoomToolBarPositionX", typeof(double), typeof(SingleGraph), new PropertyMetadata(0d));

        /// <summary>
        /// These detailed-legend properties are plain storage with no callbacks, defaulting to 0,
        /// or to null for the brush.
        /// </summary>
        public static readonly DependencyProperty DetailedLegendHeightProperty = DependencyProperty.Register("DetailedLegendHeight", typeof(double), typeof(SingleGraph), new PropertyMetadata(0d));

        public static readonly DependencyProperty DetailedLegendWidthProperty = DependencyProperty.Register("DetailedLegendWidth", typeof(double), typeof(SingleGraph), new PropertyMetadata(0d));

        public static readonly DependencyProperty DetailedLegendPositionXProperty = DependencyProperty.Register("DetailedLegendPositionX", typeof(double), typeof(SingleGraph), new PropertyMetadata(0d));

        public static readonly DependencyProperty DetailedLegendBackgroundProperty = DependencyProperty.Register("DetailedLegendBackground", typeof(Brush), typeof(SingleGraph), new PropertyMetadata(null));

        public SingleGraph()
        {
            // Must run first, because the lines below use chartControl and resources that the XAML
            // creates.
            InitializeComponent();
            DataContextChanged += SingleGraph_DataContextChanged;
            // Starts in Custom mode; IsVisibleChanged later switches a graph that has no
            // ParentGraph between Custom and None.
            chartControl.KeyboardNavigationMode = KeyboardNavigationMode.Custom;
            IsVisibleChanged += SingleGraph_IsVisibleChanged;
            // Attached to the bubbling MouseDown event despite the handler's name, so it runs only
            // when no child has already marked the press handled.
            MouseDown += SingleGraph_PreviewMouseDown;
            // FindResource throws if the key cannot be resolved from this control's resources
            // upward.
            vbtsChartShortCuts = FindResource("VBTSKeyboardShortcuts");
            // Messenger registration waits for Loaded and is undone in Unloaded, pairing the two
            // across repeated load and unload cycles.
            Loaded += SingleGraph_Loaded;
            Unloaded += SingleGraph_Unloaded;
            SizeChanged += SingleGraph_SizeChanged;
        }

        private void SingleGraph_Unloaded(object sender, RoutedEventArgs e)
        {
            // WeakReferenceMessenger throws if the same recipient registers twice for one message
            // type, so unregistering here lets the next Loaded register again.
            WeakReferenceMessenger.Default.Unregister<TextBoxFocusMessage>(this);
            WeakReferenceMessenger.Default.Unregister<LayoutContextChanged>(this);
            SizeChanged -= SingleGraph_SizeChanged;
        }

        /// <summary>
        /// As the legend aligns itself, to maintain the location row and column need to be updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SingleGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Legend legend = chartControl.FindVisualChildren<Legend>().FirstOrDefault();

            if (legend != null)
            {
                Border legendBorder = legend.FindVisualParent<Border>();

                if (legendBorder != null)
                {
                    CornerAlignment legendAlignment = chartControl.LegendAlignment;

                    Thickness legendMargin = chartControl.LegendMargin;
                    if (legendAlignment == CornerAlignment.TopLeft || legendAlignment == CornerAlignment.TopRight)
                    {
                        legendBorder.SetValue(Canvas.TopProperty, legendMargin.Top);
                        legendBorder.SetValue(Canvas.BottomProperty, double.NaN);
                    }
                    else
                    {
                        legendBorder.SetValue(Canvas.BottomProperty, legendMargin.Bottom);
                        legendBorder.SetValue(Canvas.TopProperty, double.NaN);
                    }

                    if (legendAlignment == CornerAlignment.TopLeft || legendAlignment == CornerAlignment.BottomLeft)
                    {
                        legendBorder.SetValue(Canvas.LeftProperty, legendMargin.Left);
                        legendBorder.SetValue(Canvas.RightProperty, double.NaN);
                    }
                    else
                    {
                        legendBorder.SetValue(Canvas.RightProperty, legendMargin.Right);
                        legendBorder.SetValue(Canvas.LeftProperty, double.NaN);
                    }
                }
            }
        }

        private void SingleGraph_Loaded(object sender, RoutedEventArgs e)
        {
            // Both handlers below set CustomKeyboardNavigationBindings, so the most recent message
            // decides whether shortcuts are active.
            WeakReferenceMessenger.Default.Register<TextBoxFocusMessage>(this, TextBoxFocusEventHandler);
            WeakReferenceMessenger.Default.Register<LayoutContextChanged>(this, LayoutContextChangedEventHandler);
        }

        /// <summary>
        /// Installs the shared shortcut collection only for the Graph and Map contexts; for any
        /// other context it sets the bindings to null, which removes the chart's custom keys.
        /// </summary>
        private void LayoutContextChangedEventHandler(object recipient, LayoutContextChanged message)
        {
            if (message.Context == LayoutContext.Graph || message.Context == LayoutContext.Map)
            {
                chartControl.CustomKeyboardNavigationBindings = (InputBindingCollection)vbtsChartShortCuts;
            }
            else
            {
                chartControl.CustomKeyboardNavigationBindings = null;
            }
        }

        /// <summary>
        /// Shortcuts are removed while a text box reports focus, and restored on focus loss only if
        /// the parent's current context is Graph or Map. This reads DataContext directly rather
        /// than GraphVM, so when DataContext is a PluginViewModelBase the message changes nothing.
        /// </summary>
        private void TextBoxFocusEventHandler(object recipient, TextBoxFocusMessage message)
        {
            GraphAreaViewModel vm = DataContext as GraphAreaViewModel;

            if (vm != null)
            {
                if (!message.Focussed && (vm.Parent.CurrentContext == LayoutContext.Graph || vm.Parent.CurrentContext == LayoutContext.Map))
                {
                    chartControl.CustomKeyboardNavigationBindings = (InputBindingCollection)vbtsChartShortCuts;
                }
                else
                {
                    chartControl.CustomKeyboardNavigationBindings = null;
                }
            }
        }

        /// <summary>
        /// Takes focus on any press that reaches this control. On a right press it rebuilds the
        /// context menu first, so the dynamic items reflect the view model's state at the moment of
        /// the click.
        /// </summary>
        private void SingleGraph_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Focus();
            if (e.RightButton == MouseButtonState.Pressed && DataContext is GraphAreaViewModel)
            {
                GraphAreaViewModel graphMap = (GraphAreaViewModel)DataContext;
                RefreshContextMenu(graphMap);
            }
        }

        /// <summary>
        /// Gives the view model a callback to rebuild this menu on demand, then builds it once
        /// right away; a PluginViewModelBase DataContext is not wired here.
        /// </summary>
        private void SingleGraph_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is GraphAreaViewModel)
            {
                GraphAreaViewModel graphMap = (GraphAreaViewModel)DataContext;
                graphMap.RefreshContextMenuAction = RefreshContextMenu;
                RefreshContextMenu(graphMap);
            }
        }

        private void SetChartMovingWindowSize(double XRange)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() => chartControl.MovingWindowSize = XRange);
        }

        /// <summary>
        /// Treats every menu entry with a non-null Tag as dynamic, so fixed entries declared in
        /// XAML must leave Tag unset to survive a rebuild. It appends a separator only when the
        /// parent supplies items, then the parent's items, then the graph-specific ones, and tags
        /// each one "Dynamic" so the next call removes it. For example, with 2 fixed entries, 3
        /// parent items and 1 graph item, the menu ends with 2 + 1 + 3 + 1 = 7 entries.
        /// </summary>
        private void RefreshContextMenu(GraphAreaViewModel gm)
        {
            // Cast throws InvalidCastException if any entry is not a FrameworkElement. ToList
            // takes a snapshot, so removing from Items does not disturb the query that found them.
            var previousPluginSpecificMenuItems = contextmenu.Items.Cast<FrameworkElement>().Where(c => c.Tag != null).ToList();
            while (previousPluginSpecificMenuItems.Count != 0)
            {
                contextmenu.Items.Remove(previousPluginSpecificMenuItems[0]);
                previousPluginSpecificMenuItems.RemoveAt(0);
            }

            List<MenuItem> presentationSpecificMenuItems = gm.Parent.GetGraphOrMapContextMenuItems();
            if (presentationSpecificMenuItems.Count != 0)
            {
                contextmenu.Items.Add(new Separator { Tag = "Dynamic" });
            }

            foreach (MenuItem mItem in (presentationSpecificMenuItems))
            {
                mItem.Tag = "Dynamic";
                contextmenu.Items.Add(mItem);
            }
            var menuItems = gm.GetGraphSpecificContextMenuItems();
            foreach (MenuItem mItem in menuItems)
            {
                mItem.Tag = "Dynamic";
                contextmenu.Items.Add(mItem);
            }
        }

        /// <summary>
        /// A graph with no ParentGraph controls its own keyboard mode, so a hidden chart stops
        /// handling keys; graphs with a ParentGraph are left unchanged here.
        /// </summary>
        private void SingleGraph_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ParentGraph == null)
            {
                if (IsVisible)
                {
                    chartControl.KeyboardNavigationMode = KeyboardNavigationMode.Custom;
                }
                else
                {
                    chartControl.KeyboardNavigationMode = KeyboardNavigationMode.None;
                }
            }

            // Mirrors the new visibility into the view model in every case, whether or not there
            // is a ParentGraph.
            GraphVM.Visible = (bool)e.NewValue;
        }

        public double CursorPositionX
        {
            get { return (double)GetValue(CursorPositionXProperty); }
            set { SetValue(CursorPositionXProperty, value); }
        }

        /// <summary>
        /// Puts the zoom toolbar 75 units to the right of the cursor, unless the cursor plus 75
        /// plus 108 would pass the control's width, in which case it goes 75 units to the left. For
        /// example, with a width of 500, a cursor at 300 gives 483, which fits, so the toolbar goes
        /// to 375. A cursor at 350 gives 533, which does not fit, so the toolbar goes to 275.
        /// </summary>
        static void CursorLocalPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var camv = (SingleGraph)d;
            var halfZoomToolBarWidth = 75;
            var zoomToolBarWidth = 108;

            if (camv.ActualWidth < (camv.CursorPositionX + halfZoomToolBarWidth + zoomToolBarWidth))
            {
                camv.ZoomToolBarPositionX = camv.CursorPositionX - halfZoomToolBarWidth;
            }
            else
            {
                camv.ZoomToolBarPositionX = camv.CursorPositionX + halfZoomToolBarWidth;
            }
        }

        public double ZoomToolBarPositionX
        {
            get { return (double)GetValue(ZoomToolBarPositionXProperty); }
            set { SetValue(ZoomToolBarPositionXProperty, value); }
        }

        public double DetailedLegendHeight
        {
            get { return (double)GetValue(DetailedLegendHeightProperty); }
            set { SetValue(DetailedLegendHeightProperty, value); }
        }

        public double DetailedLegendWidth
        {
            get { return (double)GetValue(DetailedLegendWidthProperty); }
            set { SetValue(DetailedLegendWidthProperty, value); }
        }

        public double DetailedLegendPositionX
        {
            get { return (double)GetValue(DetailedLegendPositionXProperty); }
            set { SetValue(DetailedLegendPositionXProperty, value); }
        }

        public Brush DetailedLegendBackground
        {
            get { return (Brush)GetValue(DetailedLegendBackgroundProperty); }
            set { SetValue(DetailedLegendBackgroundProperty, value); }
        }

        /// <summary>
        /// Ignores sender and e, so the view model can call it through ZoomInAction. A cursor
        /// position of exactly 0 falls back to the chart's horizontal centre, and the vertical
        /// centre is always used. For example, an 800×400 chart with the cursor at 0 zooms by 1.25
        /// about (400,200).
        /// </summary>
        private void ZoomIn_OnClick(object sender, RoutedEventArgs e)
        {
            var centerPoint = chartControl.CursorLocalPosition;
            if (chartControl.CursorLocalPosition == 0)
            {
                centerPoint = chartControl.ActualWidth / 2;
            }
            ChartCommands.Zoom.Execute(new ZoomArgs(ZoomOrientation.Both, ZoomDirection.ZoomIn, 1.25, new Point(centerPoint, chartControl.ActualHeight / 2)), chartControl);
        }

        private void ZoomOutFull_OnClick(object sender, RoutedEventArgs e)
        {
            // The factor 0 and point (0,0) are passed as they stand; the ZoomOutFull command
            // receives them along with ZoomOut.
            ChartCommands.ZoomOutFull.Execute(new ZoomArgs(ZoomOrientation.Both, ZoomDirection.ZoomOut, 0, new Point(0, 0)), chartControl);
        }

        private void ZoomOut_OnClick(object sender, RoutedEventArgs e)
        {
            // Uses the same centre rule as ZoomIn_OnClick, with the same 1.25 factor in the
            // ZoomOut direction.
            var centerPoint = chartControl.CursorLocalPosition;
            if (chartControl.CursorLocalPosition == 0)
            {
                centerPoint = chartControl.ActualWidth / 2;
            }

            ChartCommands.Zoom.Execute(new ZoomArgs(ZoomOrientation.Both, ZoomDirection.ZoomOut, 1.25, new Point(centerPoint, chartControl.ActualHeight / 2)), chartControl);
        }

        /// <summary>
        /// Handles the <see cref="E:MouseDownOnMainWindow" /> event.
        /// </summary>
        /// <param name="mouseOnRibbon">if set to <c>true</c> [mouse on ribbon].</param>
        private void OnMouseDownOnMainWindow(MouseEventArgs args, bool mouseOnRibbon)
        {
            var element = args.OriginalSource as FrameworkElement;

            if (element == null)
            {
                var elementContent = args.OriginalSource as FrameworkContentElement;

                while (elementContent != null && element == null)
                {
                    element = elementContent.Parent as FrameworkElement;

                    if (element == null)
                    {
                        elementContent = elementContent.Parent as FrameworkContentElement;
                    }
                }
            }

            if ((element == null || element.FindVisualParent<Button>() == null) && !mouseOnRibbon && GraphVM.Parent.HasMultipleGraph && chartControl.IsMouseOver)
            {
                GraphVM.IsSelected = true;
                foreach (var vm in GraphVM.Parent.GraphVMCollection)
                {
                    if (vm!= GraphVM)
                    {
                        vm.IsSelected = false;
                    }
                }
                if (GraphVM.IsSelected)
                {
                    Focus();
                }
            }
        }

        /// <summary>
        /// A RoutedEventArgs that is not a LegendItemClickedEventArgs reaches ShowLegend as null.
        /// The event is marked handled so it stops routing after the dynamic legend is shown.
        /// </summary>
        private void chartControl_LegendItemClicked(object sender, RoutedEventArgs e)
        {
            dynamicLegend.ShowLegend(e as LegendItemClickedEventArgs, GraphVM.ZeroIndexSeriesCollection);

            if (e != null)
            {
                e.Handled = true;
            }
        }

        BitmapSource GetSnapShotImage()
        {
            // Exports every chart element as a bitmap; the view model reaches this through its
            // GetSnapShotImage delegate.
            return chartControl.ExportToBitmapSource(ChartElements.All);
        }

        /// <summary>
        /// Returns the nested GraphVM for a PluginViewModelBase, the DataContext itself for a
        /// GraphAreaViewModel, and null otherwise. Most members here use it without a null check.
        /// </summary>
        GraphAreaViewModel GraphVM
        {
            get
            {
                if (DataContext is PluginViewModelBase)
                {
                    return ((PluginViewModelBase)DataContext).GraphVM;
                }

                return DataContext as GraphAreaViewModel;
            }
        }

        /// <summary>
        /// When this is null, SingleGraph_IsVisibleChanged manages the chart's keyboard navigation
        /// mode itself.
        /// </summary>
        internal MultipleGraph ParentGraph { get; set; }

        private void chartControl_Loaded(object sender, RoutedEventArgs e)
        {
            // For a plugin view model, the nested graph view model is pushed down to the chart and
            // canvasRegion, so their bindings resolve against GraphAreaViewModel rather than the
            // plugin.
            if (DataContext is PluginViewModelBase)
            {
                chartControl.DataContext = GraphVM;
                canvasRegion.DataContext = GraphVM;
            }

            // Hands the view model the zoom, legend, snapshot and sample-step delegates, which the
            // view model then invokes to act on this chart.
            GraphVM.legendClickedAction = chartControl_LegendItemClicked;
            GraphVM.ZoomInAction = ZoomIn_OnClick;
            GraphVM.ZoomOutAction = ZoomOut_OnClick;
            GraphVM.ZoomResetAction = ZoomOutFull_OnClick;
            GraphVM.GetSnapShotImage = GetSnapShotImage;
            GraphVM.MoveOneSampleBackAction = new Action(MoveOneSampleBack);
            GraphVM.MoveOneSampleFrontAction = new Action(MoveOneSampleForward);
            if (tlb.Visibility == Visibility.Visible)
            {
                tlb.Visibility = Visibility.Collapsed;
            }
            GraphVM.onMouseDownOnMainWindow = OnMouseDownOnMainWindow;
            // Set after the delegates above are assigned, so they are already in place by the time
            // ChartLoaded becomes true.
            GraphVM.ChartLoaded = true;
            GraphVM.SetMode = SetMode;
            GraphVM.DisposeControl = Dispose;
        }

        private void MoveOneSampleBack()
        {
            // Steps the chart one sample left through its command, with no parameter;
            // MoveOneSampleForward mirrors this to the right.
            ChartCommands.MoveSampleLeft.Execute(null, chartControl);
        }

        private void MoveOneSampleForward()
        {
            ChartCommands.MoveSampleRight.Execute(null, chartControl);
        }

        private void Dispose()
        {
            // Disposes the chart and clears the menu; the view model triggers this through
            // DisposeControl.
            chartControl.Dispose();
            if (contextmenu != null)
            {
                contextmenu.Items.Clear();
            }
        }

        private void SetKeyBoardNavigationMode(KeyboardNavigationMode mode)
        {
            chartControl.KeyboardNavigationMode = mode;
        }

        /// <summary>
        /// Each branch turns off the chart's built-in mouse navigation and installs a bindings
        /// collection from resources. ZoomX, ZoomXY and SelectRange each have their own collection,
        /// and any other mode gets the pan bindings. FindResource throws if the key cannot be
        /// found.
        /// </summary>
        private void SetMode(eMouseLeftButtonGraphToolMode mode)
        {
            if (mode == eMouseLeftButtonGraphToolMode.ZoomX)
            {
                chartControl.MouseNavigationMode = MouseNavigationMode.None;
                var navigations = (InputBindingCollection)FindResource("ZoomXDefaultMouseNavigation");
                chartControl.CustomMouseNavigationBindings = navigations;
            }
            else if (mode == eMouseLeftButtonGraphToolMode.ZoomXY)
            {
                chartControl.MouseNavigationMode = MouseNavigationMode.None;
                var navigations = (InputBindingCollection)FindResource("BoxZoomDefaultMouseNavigation");
                chartControl.CustomMouseNavigationBindings = navigations;
            }
            else if (mode == eMouseLeftButtonGraphToolMode.SelectRange)
            {
                chartControl.MouseNavigationMode = MouseNavigationMode.None;
                var navigations = (InputBindingCollection)FindResource("SelectRangeDefaultMouseNavigation");
                chartControl.CustomMouseNavigationBindings = navigations;
            }
            else
            {
                chartControl.MouseNavigationMode = MouseNavigationMode.None;
                var navigations = (InputBindingCollection)FindResource("PanDefaultMouseNavigation");
                chartControl.CustomMouseNavigationBindings = navigations;
            }
        }

        /// <summary>
        /// Set on every preview press and compared exactly on release, so any pointer movement at
        /// all counts as a drag rather than a click.
        /// </summary>
        Point mousedownPoint;

        private void chartControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any press hides the zoom toolbar; a release at the same point can show it again.
            GraphVM.ZoomToolBarVisible = false;
            mousedownPoint = e.GetPosition(chartControl);
        }

        private void chartControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Point mouseUpPoint = e.GetPosition(chartControl);
            // On a click rather than a drag, asks the view model to show the zoom toolbar. On a
            // right click with menu items, it sets contextmenu's Canvas.Left and Canvas.Top to the
            // pointer position within canvasRegion.
            if (mousedownPoint.Equals(mouseUpPoint))
            {
                GraphVM.ShowZoomToolBarOnImmedieteCursorChange();
                if (e.ChangedButton == MouseButton.Right && contextmenu.Items.Count != 0)
                {
                    Canvas.SetLeft(contextmenu, e.GetPosition(canvasRegion).X);
                    Canvas.SetTop(contextmenu, e.GetPosition(canvasRegion).Y);
                }
            }
        }

        private void chartControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            GraphVM.ZoomToolBarVisible = false;
        }

        /// <summary>
        /// If the view model is already present, IsActive follows the new visibility. Otherwise the
        /// handler subscribes to DataContextChanged, which applies the chart's current visibility
        /// once a GraphAreaViewModel arrives and then unsubscribes itself.
        /// </summary>
        private void chartControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var chart = (FrameworkElement)sender;
            if (chart.DataContext is GraphAreaViewModel)
            {
                var vm = (GraphAreaViewModel)chart.DataContext;
                vm.IsActive = (bool)e.NewValue;
            }
            else
            {
                chart.DataContextChanged += board_DataContextChanged;
            }
        }

        private void board_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var chart = (FrameworkElement)sender;
            if (chart.DataContext is GraphAreaViewModel)
            {
                var vm = (GraphAreaViewModel)chart.DataContext;
                vm.IsActive = chart.IsVisible;
                chart.DataContextChanged -= board_DataContextChanged;
            }
        }

        private void chartControl_CursorChangedByLeftRightArrow(object sender, EventArgs e)
        {
            if (GraphVM != null)
            {
                var vm = GraphVM;
                // Forwards cursor movement made with the arrow keys to the view model.
                vm.CursorMovedByLeftOrRightArrow();
            }
        }

        private void mainControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point mouseUpPoint = e.GetPosition(mainControl);
            // Marking the release as handled keeps a right-button drag from also being treated as
            // a right click.
            if (!mouseUpPoint.Equals(rightMouseDownPoint)) // If mouse position not changed then it is a click otherwise it is dragging of map
            {
                e.Handled = true;
            }
        }
        Point rightMouseDownPoint;
        private void mainControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            rightMouseDownPoint = e.GetPosition(mainControl);
        }

        private void SaveAsImage_Click(object sender, RoutedEventArgs e)
        {
            // Prepare and release must bracket the capture: prepare hides the live legend and
            // cursor, and release restores them and their bindings.
            PrepareControlForScreenShot(out BindingBase legendBinding, out BindingBase cursorBinding);
            CommonFunctions.Instance.SaveImageFile(mainControl, "Chart");
            ReleaseControlFromScreenShot(legendBinding, cursorBinding);
        }

        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            PrepareControlForScreenShot(out BindingBase legendBinding, out BindingBase cursorBinding);
            CommonFunctions.Instance.CopyImage(mainControl);
            ReleaseControlFromScreenShot(legendBinding, cursorBinding);
        }

        /// <summary>
        /// Builds the report legend series and shows exportLegendControl at the live legend's
        /// position. That position is converted through screen coordinates into this control's
        /// space. The legend must already exist in the chart's tree, or PointToScreen is called on
        /// null.
        /// </summary>
        private void PrepareControlForScreenShot(out BindingBase legendBinding, out BindingBase cursorBinding)
        {
            GraphVM.BuildReportLegendSeries();

            Legend legend = chartControl.FindVisualChildren<Legend>().FirstOrDefault();
            exportLegendControl.Visibility = Visibility.Visible;

            System.Windows.Point reportLegendPos = legend.PointToScreen(new Point(0, 0));
            reportLegendPos = PointFromScreen(reportLegendPos);
            Canvas.SetLeft(exportLegendControl, reportLegendPos.X);
            Canvas.SetTop(exportLegendControl, reportLegendPos.Y);

            // Assigning local values below replaces any one-way binding on these properties, so
            // the bindings are captured first for ReleaseControlFromScreenShot to reapply.
            legendBinding = chartControl.GetBindingExpression(Chart.IsLegendVisibleProperty)?.ParentBinding;
            cursorBinding = chartControl.GetBindingExpression(Chart.IsCursorVisibleProperty)?.ParentBinding;

            chartControl.IsLegendVisible = false;
            chartControl.IsCursorVisible = false;
            // Pumps the dispatcher down to Background priority, so layout and rendering of the
            // hidden legend and cursor finish before the image is taken.
            CommandHelper.DoEvents(DispatcherPriority.Background);
        }

        private void ReleaseControlFromScreenShot(BindingBase legendBinding, BindingBase cursorBinding)
        {
            // Properties that had no binding stay true here even if they were false before the
            // capture; bound properties take their bound value again once SetBinding reapplies the
            // binding below.
            chartControl.IsLegendVisible = true;
            chartControl.IsCursorVisible = true;

            if (legendBinding != null)
            {
                chartControl.SetBinding(Chart.IsLegendVisibleProperty, legendBinding);
            }
            if (cursorBinding != null)
            {
                chartControl.SetBinding(Chart.IsCursorVisibleProperty, cursorBinding);
            }

            exportLegendControl.Visibility = Visibility.Collapsed;

            // Collapsing and immediately re-showing the control invalidates its measure, so it is
            // laid out again after the export legend is hidden.
            Visibility = Visibility.Collapsed;
            Visibility = Visibility.Visible;
        }
    }
}
