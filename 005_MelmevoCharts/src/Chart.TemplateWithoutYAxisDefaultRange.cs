/*
 * Part of the Chart control that declares its keyboard-cursor events and legend-click event, wraps
 * its data dependency properties, and ties the control to its template, its Loaded event and its
 * routed commands. Each time a template is applied, the parts the chart uses are found again in
 * the visual tree. This covers the deck host, a busy-state notifier per Deck, the valid axes and
 * the top and bottom X axes. The axis-width handler is registered again, and templateApplied is
 * set only once all of that is cached. Keyboard and mouse navigation reach the chart as routed
 * commands, which InitializeCommandBindings maps to Executed/CanExecute handler pairs; several
 * commands share one CanExecute check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.ComponentModel;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

using Melmevo.Charts.Data;
using Melmevo.Charts.Layers;
using Melmevo.Charts.Behaviours;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Melmevo.Core.Win;
using CursorCollection = System.Collections.ObjectModel.Collection<Melmevo.Charts.Cursor>;
using Point = System.Windows.Point;

namespace Melmevo.Charts
{
    public partial class Chart : Control
    {
        #region Public Events
        /// <summary>
        /// Occurs when a LongitudinalCursor has moved using the left arrow or right arrow keyborad buttons
        /// </summary>
        public event EventHandler CursorChangedByLeftRightArrow;

        /// <summary>
        /// Occurs when a LongitudinalCursor is being moved using the left arrow or right arrow keyboard buttons
        /// </summary>
        public event EventHandler CursorBeingChangedByLeftRightArrow;

        #endregion

        #region Internal events

        /// <summary>
        /// Occurs whenever legend item is clicked.
        /// </summary>
        public event RoutedEventHandler LegendItemClicked
        {
            // Handlers are stored in the element's routed-event handler store under
            // LegendItemClickedEvent rather than in a delegate field, so they run when that routed
            // event is raised on or routed through this chart.
            add { AddHandler(LegendItemClickedEvent, value); }
            remove { RemoveHandler(LegendItemClickedEvent, value); }
        }

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// Gets or sets the DataSource property. This dependency property 
        /// indicates data source delivering data to the chart.
        /// </summary>
        [Description("Data source delivering data to the chart")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public object DataSource
        {
            // DebuggerStepThrough makes the debugger step over these trivial accessors instead of
            // into them.
            [DebuggerStepThrough]
            get { return (object)GetValue(DataSourceProperty); }
            [DebuggerStepThrough]
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Gets the DataSeriesCollection property. This dependency property 
        /// indicates collection of all data series displayed in the chart.
        /// </summary>
        [Description("Collection of all data series displayed in the chart.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<IDataSeries> DataSeriesCollection
        {
            // The getter reads through the public DataSeriesCollectionProperty, but the setter
            // must go through DataSeriesCollectionPropertyKey. A dependency property registered
            // read-only can only be written with its key, so only this class and subclasses can
            // replace the collection.
            [DebuggerStepThrough]
            get { return (ObservableRangeCollection<IDataSeries>)GetValue(DataSeriesCollectionProperty); }
            [DebuggerStepThrough]
            protected set { SetValue(DataSeriesCollectionPropertyKey, value); }
        }

        /// <summary>
        /// Gets the DataSeriesCollectionGroups property. This dependency property 
        /// indicates collections of data series, grouped by graph index.
        /// </summary>
        [Description("Collections of data series, grouped by graph index.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ObservableRangeCollection<DataSeriesCollection> DataSeriesGroups
        {
            get { return (ObservableRangeCollection<DataSeriesCollection>)GetValue(DataSeriesGroupsProperty); }
            // Written through DataSeriesGroupsPropertyKey for the same reason as
            // DataSeriesCollection: the key restricts replacement to this class and subclasses.
            protected set { SetValue(DataSeriesGroupsPropertyKey, value); }
        }

        /// <summary>
        /// Gets the IsStacked property. This dependency property 
        /// indicates whether Graph is stacked or not.
        /// </summary>
        [Description("Says whether Graph is stacked or not")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsStacked
        {
            get { return (bool)GetValue(IsStackedProperty); }
            // Unlike the two collections, this setter writes IsStackedProperty itself rather than
            // a key, so the protected modifier restricts only this CLR wrapper.
            protected set { SetValue(IsStackedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ActiveDataSeries property. This dependency property 
        /// indicates active data series.
        /// </summary>
        [Description("Active data series")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IDataSeries ActiveDataSeries
        {
            [DebuggerStepThrough]
            get { return (IDataSeries)GetValue(ActiveDataSeriesProperty); }
            [DebuggerStepThrough]
            set { SetValue(ActiveDataSeriesProperty, value); }
        }

        /// <summary>
        /// Keeps ActiveDataSeriesInfo in step with ActiveDataSeries. It searches the
        /// DataSeriesInfos of every deck, in Decks order, for the first entry whose DataSeries is
        /// the new series. Because both operands are typed as the interface, == compares
        /// references. If the same series object sits in two decks, the info from the earlier deck
        /// wins.
        /// </summary>
        private static void OnActiveDataSeriesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast returns quietly if the callback is invoked for an object that is not a
            // Chart.
            var c = dependencyObject as Chart;

            if (c == null)
                return;

            // A null value, or one that is not an IDataSeries, yields null and so clears
            // ActiveDataSeriesInfo below.
            var newSeries = e.NewValue as IDataSeries;

            // When no deck holds the series, FirstOrDefault returns null, so ActiveDataSeriesInfo
            // is null rather than stale. For example, a series added to DataSeriesCollection but
            // not yet placed in any deck leaves the info null.
            c.ActiveDataSeriesInfo = newSeries != null ?
                c.Decks.SelectMany(d => d.DataSeriesInfos).FirstOrDefault(dsi => dsi.DataSeries == newSeries) : null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// System.Windows.Controls.Control.ApplyTemplate().
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Template application can run more than once, so the handler is removed before being
            // added again below. A new delegate with the same target and method compares equal to
            // the stored one, so the removal matches and the handler is never registered twice.
            RemoveHandler(Axis.DesiredWidthChangedEvent, new RoutedEventHandler(OnAxisDesiredWidthChanged));
            // The lookups that follow walk the visual tree built from the current template, so
            // every cached part refers to the new template's elements.
            base.OnApplyTemplate();

            // Stays null when the template has no ItemsControl named PART_Decks.
            deckGrid = this.FindVisualChildren<ItemsControl>().FirstOrDefault(g => g.Name == "PART_Decks");

            // Notifiers from an earlier template still watch the old Deck elements. Disposing them
            // before clearing stops OnDeckIsBusyChanged from firing for decks no longer shown.
            foreach (var di in notifiers)
                di.Dispose();
            notifiers.Clear();

            // One notifier per Deck found, added in ascending GraphIndex order, so notifiers lists
            // decks by graph index. Each calls OnDeckIsBusyChanged when that deck's IsBusyProperty
            // changes.
            foreach (var deck in this.FindVisualChildren<Deck>().OrderBy(d => d.GraphIndex))
                notifiers.Add(new DependencyPropertyChangeNotifier(deck, Deck.IsBusyProperty, OnDeckIsBusyChanged));

            // Rebuilt from scratch each time, keeping only axes whose IsValid is true.
            axes.Clear();
            axes.AddRange(this.FindVisualChildren<Axis>().Where(a => a.IsValid));

            // Both X axes are chosen from the filtered list, so a template axis with that name
            // that is not valid, or a template lacking it, leaves the field null.
            topXAxis = axes.FirstOrDefault(a => a.Name == "PART_TopAxis");
            bottomXAxis = axes.FirstOrDefault(a => a.Name == "PART_BottomAxis");

            // Registered only after axes and the X-axis fields are refreshed, so the width handler
            // works against the current template's axes.
            AddHandler(Axis.DesiredWidthChangedEvent, new RoutedEventHandler(OnAxisDesiredWidthChanged));

            // Uses an arrow pointer when MouseNavigationMode is None or the chart cursor is
            // hidden, and the I-beam custom cursor otherwise. The mode is read with GetValue
            // directly.
            Cursor = ((MouseNavigationMode)GetValue(MouseNavigationModeProperty) == MouseNavigationMode.None) || !IsCursorVisible ? Cursors.Arrow : Melmevo.WPF.Controls.CustomCursors.IBeam;

            // Set last, so code that tests templateApplied sees every part above already cached.
            templateApplied = true;
        }

        /// <summary>
        /// If data arrived before the control was loaded, the whole ranges are shown now that the
        /// control is loaded. The two view-model commands are then created.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // dataUpdatedBeforeLoading decides whether ShowWholeRanges must run here.
            if (dataUpdatedBeforeLoading)
            {
                ShowWholeRanges();
            }

            //EscapeMouseCapture command binding
            EscapeMouseCaptureCommand = new MelmevoCommand(EscapeMouseCapture, CanEscapeMouseCapture);
            // Loaded can be raised again when the element re-enters the visual tree, so both
            // commands are re-created each time, replacing the previous instances.
            AutoScaleCommand = new MelmevoCommand(OnAutoScale, CanAutoScale);
        }

        /// <summary>
        /// Maps each routed chart command to its Executed handler and a CanExecute handler.
        /// CanExecute handlers are shared by commands that have the same precondition. Each call
        /// adds a new binding for every command.
        /// </summary>
        private void InitializeCommandBindings()
        {
            CommandBindings.Add(new CommandBinding(ChartCommands.Zoom, CommandZoom_Executed, CommandZoom_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInHorizontal, CommandZoomInHorizontal_Executed, CommandZoomInHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutHorizontal, CommandZoomOutHorizontal_Executed, CommandZoomOutHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInVertical, CommandZoomInVertical_Executed, CommandZoomInVertical_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutVertical, CommandZoomOutVertical_Executed, CommandZoomOutVertical_CanExecute));
            // The Full zoom variants reuse the CanExecute of the matching single-step zoom in the
            // same direction and axis.
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInFullHorizontal, CommandZoomInFullHorizontal_Executed, CommandZoomInHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutFullHorizontal, CommandZoomOutFullHorizontal_Executed, CommandZoomOutHorizontal_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomInFullVertical, CommandZoomInFullVertical_Executed, CommandZoomInVertical_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutFullVertical, CommandZoomOutFullVertical_Executed, CommandZoomOutVertical_CanExecute));
            // Zooming out fully in both directions shares CommandZoomOut_CanExecute rather than
            // having its own check.
            CommandBindings.Add(new CommandBinding(ChartCommands.ZoomOutFull, CommandZoomOutFull_Executed, CommandZoomOut_CanExecute));
            // Every move toward the left or right by pixel, sample, step, small step or page, and
            // to the start or end, uses CommandMoveLeft_CanExecute or CommandMoveRight_CanExecute.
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
            // Moves relative to the visible view or the selection each have their own CanExecute,
            // since they depend on the view and selection state.
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewStart, CommandMoveToViewStart_Executed, CommandMoveToViewStart_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewEnd, CommandMoveToViewEnd_Executed, CommandMoveToViewEnd_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewStartOrSelection, CommandMoveToViewStartOrSelection_Executed, CommandMoveToViewStartOrSelection_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewEndOrSelection, CommandMoveToViewEndOrSelection_Executed, CommandMoveToViewEndOrSelection_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToViewCenter, CommandMoveToViewCenter_Executed, CommandMoveToViewCenter_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToStart, CommandMoveToStart_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToEnd, CommandMoveToEnd_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToStartOrMarker, CommandMoveToStartOrMarker_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.MoveToEndOrMarker, CommandMoveToEndOrMarker_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectAll, CommandSelectAll_Executed, CommandSelectAll_CanExecute));
            // The Select variants reuse the same left/right CanExecute checks as the matching move
            // commands.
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
            // These two combined commands share the view-or-selection CanExecute handlers for
            // start and end rather than the plain left/right checks.
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToViewStartOrMoveToSelectionStart, CommandSelectToViewStartOrMoveToSelectionStart_Executed, CommandMoveToViewOrSelectionStart_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToViewEndOrMoveToSelectionEnd, CommandSelectToViewEndOrMoveToSelectionEnd_Executed, CommandMoveToViewOrSelectionEnd_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToStart, CommandSelectToStart_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToEnd, CommandSelectToEnd_Executed, CommandMoveRight_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToStartOrMarker, CommandSelectToStartOrMarker_Executed, CommandMoveLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SelectToEndOrMarker, CommandSelectToEndOrMarker_Executed, CommandMoveRight_CanExecute));
            // Shifting the whole selection has its own CanExecute for each direction.
            CommandBindings.Add(new CommandBinding(ChartCommands.ShiftSelectionLeft, CommandShiftSelectionLeft_Executed, CommandShiftSelectionLeft_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.ShiftSelectionRight, CommandShiftSelectionRight_Executed, CommandShiftSelectionRight_CanExecute));
            // Switching to the previous or next data series shares one CanExecute check for both
            // directions.
            CommandBindings.Add(new CommandBinding(ChartCommands.SwitchToPreviousDataSeries, CommandSwitchToPreviousDataSeries_Executed, CommandSwitchDataSeries_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.SwitchToNextDataSeries, CommandSwitchToNextDataSeries_Executed, CommandSwitchDataSeries_CanExecute));
            // StoreView and RestoreView each have their own CanExecute.
            CommandBindings.Add(new CommandBinding(ChartCommands.StoreView, CommandStoreView_Executed, CommandStoreView_CanExecute));
            CommandBindings.Add(new CommandBinding(ChartCommands.RestoreView, CommandRestoreView_Executed, CommandRestoreView_CanExecute));

            // Mouse-driven navigation uses the separate ChartNavigationCommands set. Each command
            // there has its own Executed/CanExecute pair.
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
            CommandBindings.Add(new CommandBinding(ChartNavigationCommands.DragVerticalThresholdLine, NavigationCommandDragVerticalThreshold_Executed, NavigationCommandDragVerticalThreshold_CanExecute));
        }

        #endregion
    }
}
