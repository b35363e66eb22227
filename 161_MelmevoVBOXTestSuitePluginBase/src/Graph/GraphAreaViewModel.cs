/*
 * Holds part of the state behind a chart of session channels: which channels sit on the X and Y
 * axes, the two marker cursors, locks, callbacks wired up by the view, and counts of what is
 * selected in the parent's sessions and result grids. GetSettings saves the axis selection and
 * SetSettings restores it onto ChannelsAvailableList, falling back to the "Elapsed time" X
 * channel. When no sessions are loaded yet, SetSettings can keep the settings in
 * pendingSettingsToApply. The constructor builds the collections and then calls RefreshChannels.
 * It then subscribes to messages for mode, culture, axis-redraw and colour changes. A position
 * that arrives while the chart is hidden is stored and replayed once Visible turns true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.Messaging;
using Infralution.Localization.Wpf;
using Microsoft.VisualBasic;
using Melmevo.Charts;
using Melmevo.Charts.Controls;
using Melmevo.Charts.DataTriggers;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Geodetics;
using Melmevo.LapTiming;
using Melmevo.MathsChannel;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph.Measurement;
using Melmevo.VBOXTestSuite.PluginBase.GraphArea;
using Melmevo.VBOXTestSuite.PluginBase.LapTiming;
using Melmevo.VBOXTestSuite.PluginBase.LapTiming.LapTimingModes;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using Extensions = Melmevo.Charts.Extensions;
using MessageBox = System.Windows.MessageBox;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using static System.Net.Mime.MediaTypeNames;
using System.Collections.Immutable;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

// graphRegions holds the chart's shaded regions (GraphRegions is a collection of Melmevo.Charts.Region);
// inside the namespace so that it comes before the base namespace's Region
using Region = Melmevo.Charts.Region;

public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable {
    private const int DesiredNumberOfPointsInAverageOfNonLinear = 10000;
    private const int AverageGraphWindowsSmoothFilterLevel = 4;
    private GraphPersistence? pendingSettingsToApply;
    private const string GateVerticalLineKeyPrefix = "Gate_";
    private const string MarkerLine1Key = "Marker1";
    private const string MarkerLine2Key = "Marker2";
    private const string MarkerRegionKey = "MarkerRegion";
    private const string YAxisSmoothedSuffixKey = "_Smoothed";
    internal const int ResponseDelayInMillisecondsBetweenTwoGraphPositionChange = 50;
    /// <summary>
    /// Static, so every GraphAreaViewModel instance shares one measure-tool view model reference.
    /// </summary>
    private static MeasureToolWindowViewModel? currentMeasureVM;

    /// <summary>
    /// Adds brackets around the localized word; for a resource text of "Smoothed" this gives "
    /// (Smoothed)" with a leading space, ready to append to a channel caption.
    /// </summary>
    private static string YAxisSmoothedSuffixCaption {
        get { return @" (" + Resources.Smoothed + @")"; }
    }
    /// <summary>
    /// Persists only channels that are ticked for the X or Y axis; channels that are available but
    /// unselected are not written to the settings.
    /// </summary>
    internal GraphPersistence GetSettings() {
        return new(
            this.ChannelsAvailable
            .Cast<AxisChannel>()
            .Where(c => c.SelectedForXAxis || c.SelectedForYAxis)
            .ToList());
    }
    /// <summary>
    /// Copies each saved channel's state onto the matching entry in ChannelsAvailableList. ASC
    /// channels are skipped unless the host has all its ASC files loaded. Saved channels with no
    /// match only raise the newChannel flag.
    /// </summary>
    internal void SetSettings(GraphPersistence graphSettings) {
        bool newChannel = false;
        if (graphSettings.Channels != null) {
            foreach (AxisChannel chnl in graphSettings.Channels) {
                if (!chnl.Channel.IsVbbAscChannel() ||
                    SessionManager.SessionsMaster.Instance.HasAllAscFilesLoaded(parent.HostId)) {
                    chnl.Channel?.PopulateChannelCaption();
                    AxisChannel chnlFromList =
                        this.ChannelsAvailableList.FirstOrDefault(c => c.Channel.Equals(chnl.Channel));
                    if (chnlFromList != null) {
                        // At most one channel may hold the X axis. Before a saved X selection is
                        // copied in, any other channel currently on X is switched off, so the copy
                        // does not leave two X channels.
                        if (chnl.SelectedForXAxis) {
                            //If new channel was added to x-axis variable, set the old one of.
                            AxisChannel axisChnl =
                                this.ChannelsAvailableList.Find(c => c.SelectedForXAxis && !c.Channel.Equals(chnl.Channel));
                            if (axisChnl != null)
                                axisChnl.SwitchOffXAxisChannelSilently();
                        }

                        chnlFromList.Copy(chnl);
                    }
                    else
                        newChannel = true;
                }
            }

            // A Y channel keeps its MergeOrder only while another channel shares its
            // YAxisLastUsedOrder. For example, if A and B both have order 2, both keep it. If A
            // alone has order 3, A's MergeOrder is cleared to null.
            for (int i = 0; i < this.ChannelsAvailableList.Count; i++) {
                AxisChannel chnl = this.ChannelsAvailableList[i];
                if (chnl.SelectedForYAxis && chnl.MergeOrder is not null && !this.ChannelsAvailableList.Any(d => d != chnl && d.YAxisLastUsedOrder == chnl.YAxisLastUsedOrder))
                    chnl.MergeOrder = null;
            }
        }

        // Re-reads the active X channel from the xAxisChannels entry flagged SelectedForXAxis; if
        // none is flagged, or the list is null, the result is null.
        this.selectedXAxis = ((AxisChannel?)this.xAxisChannels?.FirstOrDefault(c => ((AxisChannel)c).SelectedForXAxis))?.Channel?.Channel;

        // With no X channel restored, the channel named "Elapsed time" is selected as the default;
        // if it is absent, selectedXAxis stays null.
        if (this.selectedXAxis == null) {
            AxisChannel? axisChannel = this.xAxisChannels?.FirstOrDefault(c => ((AxisChannel)c).Channel.ChannelName == "Elapsed time") as AxisChannel;
            if (axisChannel is not null) {
                axisChannel.SelectedForXAxis = true;
                this.selectedXAxis = axisChannel?.Channel.Channel;
            }
        }
        // Keeps the settings for later only when no sessions are present and at least one saved
        // channel had no match. With sessions loaded, or with every channel matched, any pending
        // settings are cleared.
        this.pendingSettingsToApply = (this.SessionInfos == null || this.SessionInfos.Count == 0) && newChannel ? graphSettings : null;
    }
    /// <summary>
    /// Lower end of the marker range, whichever marker was placed; with marker 1 at 12.5 and marker
    /// 2 at 4 this returns 4 (and ToMarkerCoursorValue returns 12.5). Null unless both markers are
    /// set.
    /// </summary>
    internal double? FromMarkerCoursorValue {
        get {
            if (MarkerCursorValue1 != null && MarkerCursorValue2 != null) {
                return Math.Min((double)MarkerCursorValue1, (double)MarkerCursorValue2);
            }
            return default;
        }
    }

    internal double? ToMarkerCoursorValue {
        get {
            if (MarkerCursorValue1 != null && MarkerCursorValue2 != null) {
                return Math.Max((double)MarkerCursorValue1, (double) MarkerCursorValue2);
            }
            return default;
        }
    }
    internal double? MarkerCursorValue1 => this.markerCursorValue1;

    internal double? MarkerCursorValue2 => this.markerCursorValue2;

    public eMouseLeftButtonGraphToolMode MouseLeftButtonToolMode => this.mouseLeftButtonToolMode;

    /// <summary>
    /// True only when at least two of the parent's sessions are selected; a null session dictionary
    /// counts as none.
    /// </summary>
    public bool HasMoreThanOneSessionSelected {
        get {
            if (this.parent.SessionInfos != null)
                return this.parent.SessionInfos.Count(c => c.Value.IsSelected) > 1;
            return false;
        }
    }

    /// <summary>
    /// Counts selected regions across all sessions, leaving out aggregate regions. Two sessions
    /// with one selected region each give 2, which makes this true.
    /// </summary>
    public bool HasMoreThanOneRegionSelected {
        get {
            if (this.parent.SessionInfos != null)
                return this.parent.SessionInfos.Sum(c => c.Value.Regions.Count(d => d.IsSelected && !d.IsAggregateRegion)) > 1;
            return false;
        }
    }

    /// <summary>
    /// Same count as above but over each session's AverageRegions, which have no aggregate filter.
    /// </summary>
    public bool HasMoreThanOneAverageRegionSelected {
        get {
            if (this.parent.SessionInfos != null) {
                return this.parent.SessionInfos.Sum(c => c.Value.AverageRegions.Count(d => d.IsSelected)) > 1;
            }
            return false;
        }
    }

    /// <summary>
    /// Each SemaphoreSlim starts with a count of 1, so it admits one holder at a time and acts as
    /// an async-capable mutex.
    /// </summary>
    private readonly SemaphoreSlim graphDrawConcurrecyController = new(1);
    private readonly SemaphoreSlim ChannelAddRemoveConcurrecyController = new(1);
    private readonly SemaphoreSlim RegionAddRemoveNonWholeSessionConcurrecyController = new(1);
    private readonly SemaphoreSlim videoLoopBackLocker = new(1);
    /// <summary>
    /// Recursion is enabled, so a thread that already holds this lock can take it again without
    /// deadlocking.
    /// </summary>
    private readonly ReaderWriterLockSlim RefreshChannelsReadWriteLock = new(LockRecursionPolicy.SupportsRecursion);
    private bool chartAlreadyRefreshing = false;
    private SemaphoreSlim cursorMouseClickRecursiveLocker = new SemaphoreSlim(1);
    private Action? DrawInWholeSessionModeWhenNoRegionsCallBack2;
    private bool preserveZoom;
    /// <summary>
    /// Starts as the "Elapsed time" channel until SetSettings chooses a saved or default X channel.
    /// </summary>
    internal DataSource.MelmevoChannel? selectedXAxis = new DataSource.MelmevoChannel("Elapsed time", 0);

    internal Action? DisposeControl;
    private bool visible;
    /// <summary>
    /// Position requested while the chart was not visible; the Visible setter replays it and then
    /// clears it.
    /// </summary>
    private PositionChangedEventArgs? positionSetWhenInvisible;
    internal Action<eMouseLeftButtonGraphToolMode>? SetMode;

    internal EventHandler<RoutedEventArgs>? legendClickedAction;
    internal EventHandler<RoutedEventArgs>? ZoomInAction;
    internal EventHandler<RoutedEventArgs>? ZoomOutAction;
    internal EventHandler<RoutedEventArgs>? ZoomResetAction;
    internal Action<GraphAreaViewModel>? RefreshContextMenuAction;
    internal Action? MoveOneSampleBackAction;
    internal Action? MoveOneSampleFrontAction;

    private bool showAverageGraphOnly;
    private bool previousWholeSessionMode = true;
    private double cursorValue;
    private bool zoomToolBarVisible;
    Dictionary<string, Color> customColoursUsedForDataseriesBeforeReload = new Dictionary<string, Color>();
    internal Func<BitmapSource>? GetSnapShotImage;

    private bool emptyGraph;
    #region Fields
    /// <summary>
    /// Min and max start inverted, at double.MinValue and double.MaxValue, so grandMinX is greater
    /// than grandMaxX until real X values are stored.
    /// </summary>
    private double grandMaxX = double.MinValue;
    private double grandMinX = double.MaxValue;
    private double? markerCursorValue1;

    private double? markerCursorValue2;
    private DateTime showDynamicToolBarStartTime;
    private bool cursorVisible = true;
    private ObservableCollection<IChannelOrganiserItem> channelsAvailable = new();
    private ObservableCollection<IChannelOrganiserItem> xAxisChannels = new();
    private bool isLegendVisible;
    private bool isSelected;
    private bool isActive;
    private bool drawPending;
    private bool chartLoaded;
    private bool isDetailedLegendVisible;

    private Guid uniqueChartId;
    private bool isInReportsMode;
    private eMouseLeftButtonGraphToolMode mouseLeftButtonToolMode;
    private int previousRegionInAllSessionsCount = 0;
    private ObservableRangeCollection<IDataSeries> graphData;
    private ObservableRangeCollection<IDataSeries> graphDataUsed;
    private ObservableRangeCollection<IDataSeries> silentgraphDataUsedForMeasurementOnly =
        new();
    private ObservableRangeCollection<Region> graphRegions;
    private Dictionary<string,double> dataseriesMinValue;
    private Dictionary<string, double> dataseriesMaxValue;
    private readonly PluginViewModelBase parent;
    internal Action<MouseEventArgs, bool>? onMouseDownOnMainWindow;
    private DateTime? waitForHalfSeconds = null;
    private DateTime lastMouseDownUtcTimeOnChart;
    private int? graphIndexToUseForChannelsDroppedFromOtherChart = null;
    private bool loading;
    private bool previousCursorValueIsNan = false;
    private bool wholeSessionMode = true;
    private List<AxisChannel> channelsAvailableList;
    private bool? wholeSessionModeSetByUser;
    private bool isEnabled = true;
    private DataSeriesCollection? zeroIndexDataSeriesCollection;
    #endregion

    /// <summary>
    /// Gives direct field access for tests; it raises no change notification and triggers no
    /// redraw.
    /// </summary>
    internal double CursorValueForTesting {
        get
        {
            return this.cursorValue;
        }
        set
        {
            this.cursorValue = value;
        }
    }

    internal DataSource.MelmevoChannel? SelectedXAxisForTesting {
        get
        {
            return this.selectedXAxis;
        }
        set
        {
            this.selectedXAxis = value;
        }
    }

    internal PositionChangedEventArgs? LastDesiredPositionWhenInvisible {
        get { return this.positionSetWhenInvisible; }
    }

    #region Commands
    public MelmevoCommand playCommand;
    private double chartMovingSize;
    #endregion Commands

    /// <summary>
    /// WholeSessionMode is true only with a non-null parent that is offline; a null parent gives
    /// false. Chart sharpness is the inverse of the host's smooth-line default and is false when
    /// that default cannot be read. Points default to shown.
    /// </summary>
    public GraphAreaViewModel(PluginViewModelBase parent) {
        this.wholeSessionMode = parent?.IsInOnlineMode == false;
        chartSharpness = !parent?.ParentWindowViewModel?.DefaultChartLineStyleAsSmooth ?? false;
        showPointsOnChart = parent?.ParentWindowViewModel?.DefaultChartLineShowPoints ?? true;
        this.dataseriesMaxValue = new Dictionary<string, double>();
        this.dataseriesMinValue = new Dictionary<string, double>();
        // The parent, dictionaries and region collection are assigned before RefreshChannels,
        // which runs with this object still partly built.
        this.parent = parent;
        this.graphRegions = new ObservableRangeCollection<Region>();
        this.uniqueChartId = Guid.NewGuid();
        this.RefreshChannels();
        // WeakReferenceMessenger holds these recipients weakly, so the subscriptions alone do not
        // keep this view model alive.
        WeakReferenceMessenger.Default.Register<OnlineOfflineModeChangedMessage>(this, OnlineOfflineModeChanged);
        WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, this.CultureChanged);
        WeakReferenceMessenger.Default.Register<CultureChangedForReportMessage>(this, this.CultureChanged);
        WeakReferenceMessenger.Default.Register<AxisRedrawRequiredMessage>(this, chnl_RedrawRequired);
        WeakReferenceMessenger.Default.Register<GraphDataSeriesColourChangedByHostApplicationMessage>(this, dataSeries_ColourChanged);
    }

    public MelmevoCommand stopCommand;
    private MelmevoCommand addMarkerCommand;
    private MelmevoCommand removeMarkerCommand;
    private MelmevoCommand rangeSelectedComamnd;
    private MelmevoCommand verticalThresholdLineDraggedCommand;
    private MelmevoCommand cutComamnd;
    private MelmevoCommand cursorStartDragCommand;
    private GraphPositionChangedByUserMessage lastMessageWhileDragging;
    private bool cursorDragging;
    private MelmevoCommand autoScaleYAxisCommand;
    private Melmevo.Core.MelmevoCommand autoScaleCommand;
    private Melmevo.Core.MelmevoCommand applyYAxisDefaultRangeCommand;
    private Melmevo.Core.MelmevoCommand escapeMouseCaptureCommand;
    private MelmevoCommand cursorFinishDragCommand;
    private MelmevoCommand cutBeforeComamnd;
    private MelmevoCommand cutAfterComamnd;
    private MelmevoCommand legendCommand;
    private MelmevoCommand measureCommand;
    private bool chartSharpness;
    private bool showPointsOnChart;
    private MelmevoCommand mouseLeftButtonModeCommand;
    private MelmevoCommand smoothCommand;
    private MelmevoCommand scaleCommand;
    private MelmevoCommand zoomInCommand;
    private MelmevoCommand zoomOutCommand;
    private MelmevoCommand zoomResetCommand;

    private eMouseLeftButtonGraphToolMode? previousMouseLeftButtonToolModeBeforeControlKey;
    private bool userInteractedWithChartWhlistPlayingAtleastOnce;
    private bool lastMouseDownOnGraph = false;
    private readonly SemaphoreSlim sessionLoadedOrRemovedsynclocker = new(1);
    private bool graphDrawnInWholeSessionModeWithoutRuns;
    private readonly SemaphoreSlim gateMarkerLock = new(1);

    /// <summary>
    /// Only a real change from hidden to shown replays a stored position. The replay is queued with
    /// BeginInvoke on the application dispatcher, then the stored value is cleared. Hiding the
    /// chart keeps any stored position.
    /// </summary>
    internal bool Visible {
        get { return this.visible; }
        set {
            if (this.visible != value) {
                this.visible = value;
                if (this.positionSetWhenInvisible != null && value) {
                    Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() => {
                        this.SetPositionAt(this.positionSetWhenInvisible, false);
                        this.positionSetWhenInvisible = null;
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Non-null only for a multiple-runs parent; it flattens every result grid into one list of
    /// selected rows. Any other parent type gets null rather than an empty list.
    /// </summary>
    public List<IGraphResult>? SelectedResults {
        get {
            if (this.parent is MultipleRunsTestViewModel multipleRunsTestVM)
                return multipleRunsTestVM.ResultGrids
                    .SelectMany(c => c.ResultItems)
                    .Where(d => d.IsSelected)
                    .Cast<IGraphResult>()
                    .ToList();
            return null;
        }
    }

    /// <summary>
    /// Like SelectedResults, but aggregate rows are left out.
    /// </summary>
    public List<IGraphResult>? SelectedNonAggregateResults {
        get {
            if (this.parent is MultipleRunsTestViewModel multipleRunsTestVM)
                return multipleRunsTestVM.ResultGrids
                    .SelectMany(c => c.ResultItems)
                    .Where(d => d.IsSelected && !d.IsAggregateRow)
                    .Cast<IGraphResult>()
                    .ToList();
            return null;
        }
    }

    /// <summary>
    /// Like SelectedResults, but only selected rows that are average footer rows are kept.
    /// </summary>
    public List<IGraphResult>? SelectedAverageResults {
        get {
            if (this.parent is MultipleRunsTestViewModel multipleRunsTestVM)
                return multipleRunsTestVM.ResultGrids
                    .SelectMany(c => c.ResultItems)
                    .Where(d => d.IsSelected && d.IsAverageFooterRow)
                    .Cast<IGraphResult>()
                    .ToList();
            return null;
        }
    }

    public bool IsPlaying => this.parent.TheReplayDriver.IsPlaying;

    /// <summary>
    /// PropertyChanged is raised only on an actual change. After it, the parent is asked to refresh
    /// its background-drawing properties, so both views track the loading flag together.
    /// </summary>
    public bool Loading {
        get { return this.loading; }
        set {
            if (this.loading != value) {
                this.loading = value;
                Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(Loading), false);
                this.parent?.RefreshDrawingInBackgroundProperties();
            }
        }
    }

    public Guid UniqueChartID => this.uniqueChartId;
}
