/*
 * Binds the chart to the parts of its applied template and routes its commands and mouse state.
 * OnApplyTemplate can run more than once, so each run disposes and rebuilds the per-deck IsBusy
 * notifiers, refills the axis list, and swaps the axis width-change handler out and back in.
 * OnLoaded creates the command objects and, if data arrived before loading, shows the whole
 * ranges. InitializeCommandBindings maps each routed chart and navigation command to an execute
 * handler and a can-execute handler, and many commands share a can-execute handler. The rest
 * copies deck hover state into data contexts and exposes dependency-property wrappers and events.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.Core.Win;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.Charts
{
    public partial class Chart : Control
    {
        /// <summary>
        /// Refreshes the per-deck hover flags when the right button goes down, so anything reacting
        /// to the same press can read which deck is under the pointer.
        /// </summary>
        private void Chart_PreviewRightMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateMouseOverdataSeries();
        }

        /// <summary>
        /// Copies each Deck's IsMouseOver onto its data context when that context is a
        /// DataSeriesCollection; a null Decks collection makes this a no-op.
        /// </summary>
        private void UpdateMouseOverdataSeries()
        {
            if (Decks == null)
            {
                return;
            }

            foreach (Deck deck in Decks)
            {
                // The pattern fails for a null data context as well as for any other type, so such
                // decks are skipped and nothing of theirs is written.
                if (deck.DataContext is not DataSeriesCollection dataContext)
                {
                    continue;
                }

                // Every matching deck is written, not only the hovered one, so a deck the pointer
                // has left gets false; with the pointer outside all decks, every flag ends false.
                dataContext.IsMouseOver = deck.IsMouseOver;
            }
        }

        /// <summary>
        /// Each call rebuilds the template-derived state from the current visual tree instead of
        /// adding to what an earlier call found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Removing the handler first keeps a repeated template application from stacking a
            // second subscription when it is added again below; a new delegate instance still
            // matches because delegates compare by target and method.
            RemoveHandler(Axis.DesiredWidthChangedEvent, new RoutedEventHandler(OnAxisDesiredWidthChanged));

            base.OnApplyTemplate();

            // Get the deckGrid and subscribe to the IsBusy changes of its decks
            deckGrid = this.FindVisualChildren<ItemsControl>().FirstOrDefault(g => g.Name == "PART_Decks");

            // Notifiers from a previous template are disposed before the list is cleared, so none
            // are dropped from the list while still undisposed.
            foreach (DependencyPropertyChangeNotifier notifier in notifiers)
            {
                notifier.Dispose();
            }

            notifiers.Clear();

            // Decks are taken in ascending GraphIndex order, so the notifier list follows graph
            // order rather than visual-tree order; each one reports IsBusy changes to
            // OnDeckIsBusyChanged.
            foreach (Deck deck in this.FindVisualChildren<Deck>().OrderBy(d => d.GraphIndex))
            {
                notifiers.Add(new DependencyPropertyChangeNotifier(deck, Deck.IsBusyProperty, OnDeckIsBusyChanged));
            }

            // Get the axes & store them
            axes.Clear();
            // Only axes whose IsValid is true are kept, so an absent or invalid template axis
            // leaves nothing in the list for it.
            axes.AddRange(this.FindVisualChildren<Axis>().Where(a => a.IsValid));
            // Both lookups search only the filtered list, so topXAxis or bottomXAxis is null when
            // that named part is missing or not valid.
            topXAxis = axes.FirstOrDefault(a => a.Name == "PART_TopAxis");
            bottomXAxis = axes.FirstOrDefault(a => a.Name == "PART_BottomAxis");

            // The routed event bubbles up from descendant axes, so one handler on the chart covers
            // all of them; it is added back after the removal at the top, leaving exactly one
            // subscription.
            AddHandler(Axis.DesiredWidthChangedEvent, new RoutedEventHandler(OnAxisDesiredWidthChanged));

            // The arrow is used when the navigation mode is Pan or the cursor is hidden; otherwise
            // the I-beam is used. For example, Pan with IsCursorVisible true gives the arrow, and
            // any other mode with IsCursorVisible true gives the I-beam.
            Cursor = ((MouseNavigationMode)GetValue(MouseNavigationModeProperty) == MouseNavigationMode.Pan) || !IsCursorVisible ? Cursors.Arrow : CustomCursors.IBeam;

            // Set as the last step, so the flag only marks a template run that completed.
            templateApplied = true;
        }

        /// <summary>
        /// Runs on every Loaded event, so the command properties get fresh instances each time the
        /// chart is loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // When data was updated before the chart loaded, the full ranges are shown now that
            // the control is in the tree.
            if (dataUpdatedBeforeLoading)
            {
                ShowWholeRanges();
            }

            // Each command pairs an execute method with the can-execute method that decides
            // whether it is enabled.
            EscapeMouseCaptureCommand = new MelmevoCommand(EscapeMouseCapture, CanEscapeMouseCapture);
            AutoScaleCommand = new MelmevoCommand(this.OnAutoScale, this.CanAutoScale);
            ApplyYAxisDefaultRangeCommand = new MelmevoCommand(this.OnApplyYAxisDefaultRange, this.CanApplyYAxisDefaultRange);
        }

        /// <summary>
        /// Adds the command bindings of the chart to the CommandBindings collection.
        /// </summary>
        private void InitializeCommandBindings()
        {
            // Add the CommandBindings
            CommandBindings.Add(new CommandBinding(ChartCommands.Zoom, CommandZoom_Executed, CommandZoom_CanExecute));
            // Each binding ties a routed command to the handler that runs it and the handler that
            // decides whether it is enabled; the bindings sit on the chart, so they answer
            // commands raised on the chart or its focused descendants.
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInHorizontal, CommandZoomInHorizontal_Executed, CommandZoomInHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutHorizontal, CommandZoomOutHorizontal_Executed, CommandZoomOutHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInVertical, CommandZoomInVertical_Executed, CommandZoomInVertical_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutVertical, CommandZoomOutVertical_Executed, CommandZoomOutVertical_CanExecute));
            // The full-zoom variants reuse the can-execute handler of the matching single-step
            // zoom, so a full zoom is enabled exactly when the single step in that direction is.
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInFullHorizontal, CommandZoomInFullHorizontal_Executed, CommandZoomInHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutFullHorizontal, CommandZoomOutFullHorizontal_Executed, CommandZoomOutHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInFullVertical, CommandZoomInFullVertical_Executed, CommandZoomInVertical_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutFullVertical, CommandZoomOutFullVertical_Executed, CommandZoomOutVertical_CanExecute));
            // ZoomOutFull uses CommandZoomOut_CanExecute, a handler shared with none of the other
            // zoom bindings.
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutFull, CommandZoomOutFull_Executed, CommandZoomOut_CanExecute));
            // Every leftward pixel, sample, step, page and jump-to-start command, for moving and
            // for selecting alike, shares CommandMoveLeft_CanExecute, and every rightward one
            // shares CommandMoveRight_CanExecute, so all of them enable and disable together.
            CommandBindings.Add(new CommandBinding(ChartCommands.MovePixelLeft, CommandMovePixelLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MovePixelRight, CommandMovePixelRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveSampleLeft, CommandMoveSampleLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveSampleRight, CommandMoveSampleRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveStepLeft, CommandMoveStepLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveStepRight, CommandMoveStepRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveSmallStepLeft, CommandMoveSmallStepLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveSmallStepRight, CommandMoveSmallStepRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MovePageLeft, CommandMovePageLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MovePageRight, CommandMovePageRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewStart, CommandMoveToViewStart_Executed, CommandMoveToViewStart_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewEnd, CommandMoveToViewEnd_Executed, CommandMoveToViewEnd_CanExecute));
            // These two commands have their own can-execute handlers, separate from the
            // selection-extending counterparts bound further down.
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewStartOrSelection, CommandMoveToViewStartOrSelection_Executed, CommandMoveToViewStartOrSelection_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewEndOrSelection, CommandMoveToViewEndOrSelection_Executed, CommandMoveToViewEndOrSelection_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewCenter, CommandMoveToViewCenter_Executed, CommandMoveToViewCenter_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToStart, CommandMoveToStart_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToEnd, CommandMoveToEnd_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToStartOrMarker, CommandMoveToStartOrMarker_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToEndOrMarker, CommandMoveToEndOrMarker_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectAll, CommandSelectAll_Executed, CommandSelectAll_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectPixelLeft, CommandSelectPixelLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectPixelRight, CommandSelectPixelRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectSampleLeft, CommandSelectSampleLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectSampleRight, CommandSelectSampleRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectStepLeft, CommandSelectStepLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectStepRight, CommandSelectStepRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectSmallStepLeft, CommandSelectSmallStepLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectSmallStepRight, CommandSelectSmallStepRight_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectPageLeft, CommandSelectPageLeft_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectPageRight, CommandSelectPageRight_Executed, CommandMoveRight_CanExecute));
            // These select-or-move commands use the MoveToViewOrSelection can-execute handlers,
            // not the handlers of MoveToViewStartOrSelection and MoveToViewEndOrSelection above.
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToViewStartOrMoveToSelectionStart, CommandSelectToViewStartOrMoveToSelectionStart_Executed, CommandMoveToViewOrSelectionStart_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToViewEndOrMoveToSelectionEnd, CommandSelectToViewEndOrMoveToSelectionEnd_Executed, CommandMoveToViewOrSelectionEnd_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToStart, CommandSelectToStart_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToEnd, CommandSelectToEnd_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToStartOrMarker, CommandSelectToStartOrMarker_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToEndOrMarker, CommandSelectToEndOrMarker_Executed, CommandMoveRight_CanExecute));
            // Shifting the selection has its own per-direction checks instead of the shared
            // move-left and move-right handlers.
            CommandBindings.Add(new CommandBinding(ChartCommands.ShiftSelectionLeft, CommandShiftSelectionLeft_Executed, CommandShiftSelectionLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ShiftSelectionRight, CommandShiftSelectionRight_Executed, CommandShiftSelectionRight_CanExecute));
            // Both directions share one can-execute handler, so switching to the previous and to
            // the next series are enabled together.
            CommandBindings.Add(new CommandBinding(ChartCommands.SwitchToPreviousDataSeries, CommandSwitchToPreviousDataSeries_Executed, CommandSwitchDataSeries_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SwitchToNextDataSeries, CommandSwitchToNextDataSeries_Executed, CommandSwitchDataSeries_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.StoreView, CommandStoreView_Executed, CommandStoreView_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.RestoreView, CommandRestoreView_Executed, CommandRestoreView_CanExecute));
            // The navigation commands below come from ChartNavigationCommands, a separate set from
            // ChartCommands, and each has its own execute and can-execute pair.
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.Zoom, NavigationCommandZoom_Executed, NavigationCommandZoom_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.ZoomAxis, NavigationCommandZoomAxis_Executed, NavigationCommandZoomAxis_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.RubberbandZoom, NavigationCommandRubberbandZoom_Executed, NavigationCommandRubberbandZoom_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.SelectRange, NavigationCommandSelectRange_Executed, NavigationCommandSelectRange_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.Translate, NavigationCommandTranslate_Executed, NavigationCommandTranslate_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.Expand, NavigationCommandExpand_Executed, NavigationCommandExpand_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.Pan, NavigationCommandPan_Executed, NavigationCommandPan_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.PanAxis, NavigationCommandPanAxis_Executed, NavigationCommandPanAxis_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.CenterAxis, NavigationCommandCenterAxis_Executed, NavigationCommandCenterAxis_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.MoveCursor, NavigationCommandMoveCursor_Executed, NavigationCommandMoveCursor_CanExecute));
            // The command is named for a threshold line, and its handlers are the
            // NavigationCommandDragVerticalThreshold pair.
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.DragVerticalThresholdLine, NavigationCommandDragVerticalThreshold_Executed, NavigationCommandDragVerticalThreshold_CanExecute));
        }

        #region Dependency Properties

        /// <summary>
        /// The data source that the Chart should use for getting its data.
        /// </summary>
        [Description( "Data source delivering data to the chart" )]
        [Category( "Common" )]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public object DataSource
        {
            // The debugger steps over this accessor instead of into it.
            [DebuggerStepThrough]
            get
            {
                // The stored value is returned as object, so callers must cast it themselves.
                return GetValue(DataSourceProperty);
            }
            [DebuggerStepThrough]
            set
            {
                SetValue( DataSourceProperty, value );
            }
        }

        /// <summary>
        /// Occurs whenever the cursor location is changed by the arrow keys
        /// </summary>
        public event EventHandler CursorChangedByLeftRightArrow;

        /// <summary>
        /// Occurs whenever zooming/panning occurs
        /// </summary>
        public event EventHandler<ChartZoomedOrPannedEventArgs> ZoomedOrPanned;
        /// <summary>
        /// Occurs when the size of the axis changes
        /// </summary>
        public event EventHandler<AxisSizeChangedEventArgs> AxisSizeChanged;

        /// <summary>
        /// Occurs whenever the cursor location is trying to be changed by the arrow keys
        /// </summary>
        public event EventHandler CursorBeingChangedByLeftRightArrow;

        /// <summary>
        /// Legend Item Clicked
        /// </summary> 
        public event RoutedEventHandler LegendItemClicked
        {
            // Handlers are kept in the element's routed-event store under LegendItemClickedEvent
            // instead of a delegate field, so they take part in routing.
            add
            {
                AddHandler(LegendItemClickedEvent, value);
            }

            remove
            {
                RemoveHandler(LegendItemClickedEvent, value);
            }
        }

        /// <summary>
        /// Collection of all data series displayed in the chart.
        /// </summary>
        [Description("Collection of all data series displayed in the chart.")]
        [Category( "Common" )]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<IDataSeries> DataSeriesCollection
        {
            [DebuggerStepThrough]
            get
            {
                // A stored value of any other type would throw on this cast, while a null value
                // passes through as null.
                return (ObservableRangeCollection<IDataSeries>)GetValue(DataSeriesCollectionProperty);
            }
            [DebuggerStepThrough]
            protected set
            {
                // Writing goes through the property key, so the dependency property is read-only
                // from outside; only this class and subclasses can replace the collection.
                SetValue(DataSeriesCollectionPropertyKey, value);
            }
        }

        /// <summary>
        /// Collections of data series, Grouped by GraphIndex.
        /// </summary>
        [Description("Collections of data series, grouped by graph index.")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesCollection> DataSeriesGroups
        {
            get
            {
                // Holds one DataSeriesCollection per group; the same cast rules apply as for
                // DataSeriesCollection.
                return (ObservableRangeCollection<DataSeriesCollection>)GetValue(DataSeriesGroupsProperty);
            }
            protected set
            {
                // Set through the read-only key, like DataSeriesCollection.
                SetValue(DataSeriesGroupsPropertyKey, value);
            }
        }

        /// <summary>
        /// Says whether Graph is Stacked or not
        /// </summary>
        [Description("Says whether Graph is stacked or not")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsStacked
        {
            get
            {
                // An unset value yields the property's registered default, which the cast unboxes.
                return (bool)GetValue(IsStackedProperty);
            }
            protected set
            {
                // Unlike the two collections, this writes through IsStackedProperty itself rather
                // than a property key; only the CLR setter is protected.
                SetValue(IsStackedProperty, value);
            }
        }

        /// <summary>
        /// Active data series
        /// </summary>
        [Description("Active data series")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IDataSeries ActiveDataSeries
        {
            [DebuggerStepThrough]
            get
            {
                // The cast yields null when no series is active.
                return (IDataSeries)GetValue(ActiveDataSeriesProperty);
            }
            [DebuggerStepThrough]
            set
            {
                // The setter is public, so code outside the chart can change which series is
                // active.
                SetValue(ActiveDataSeriesProperty, value);
            }
        }

        #endregion
    }
}
