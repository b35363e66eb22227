/*
 * Keeps the tabs under the map/plot area in step with the current context (editing or output) and
 * with waypoint selection on the simulation timeline. A context change rebuilds the tab list on
 * the UI dispatcher and selects a default tab. Selecting a tab by index activates it and may close
 * the waypoint overview. In the editor's coordinates mode, timeline selection events add or remove
 * the waypoint overview tab. Output completion or error events drop the live output view and
 * return to the editor context, and the event subscriptions made in the constructor are removed in
 * DisposeVM.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Melmevo.DataTypes.Win;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using static Melmevo.SatGen.ViewModelLocator;
using Application = System.Windows.Application;

internal partial class ContextTabsViewModel : ScenarioEditorViewModel
{
    private readonly RouteMapViewModel editorViewModel;
    private readonly SimulationTimelineViewModel simViewModel;
    private readonly OutputViewModel outputModule;
    private readonly IApplicationService appService;
    /// <summary>
    /// Bound tab collection whose contents UpdateTabLists clears and refills on every context
    /// change; the waypoint overview tab is also added and removed individually.
    /// </summary>
    private readonly ObservableRangeCollection<ContextItemViewModel> contextTabs;

    private Context context;
    /// <summary>
    /// Stored index into contextTabs; the setter only clamps it from below, so callers pass indexes
    /// obtained from the current list.
    /// </summary>
    private int selectedContextTabIndex;
    private readonly ScenarioRouteViewModel scenarioRouteViewModel;
    private readonly AlmanacsViewModel almanacsViewModel;
    private readonly SatellitesViewModel satellitesViewModel;
    private readonly CreateViewModel createViewModel;
    private readonly WaypointOverviewViewModel waypointOverviewViewModel;

    public ContextTabsViewModel(
        SimulationModel model,
        RouteMapViewModel editorViewModel,
        SimulationTimelineViewModel simViewModel,
        OutputViewModel outputModule,
        IApplicationService appService,
        ScenarioRouteViewModel scenarioRouteViewModel,
        AlmanacsViewModel almanacsViewModel,
        SatellitesViewModel satellitesViewModel,
        CreateViewModel createViewModel,
        WaypointOverviewViewModel WaypointOverviewViewModel)
        : base(model)
    {
        this.editorViewModel = editorViewModel;
        this.simViewModel = simViewModel;
        this.outputModule = outputModule;
        this.appService = appService;
        this.scenarioRouteViewModel = scenarioRouteViewModel;
        this.createViewModel = createViewModel;
        this.almanacsViewModel = almanacsViewModel;
        this.satellitesViewModel = satellitesViewModel;
        this.waypointOverviewViewModel = WaypointOverviewViewModel;
        contextTabs = new ObservableRangeCollection<ContextItemViewModel>();

        // The Context setter only rebuilds tabs when the value differs from the field, so the
        // explicit UpdateContextTabs call below guarantees the list is built even if the field
        // already holds Editor.
        Context = Context.Editor;
        UpdateContextTabs();

        simViewModel.SelectedTimeChanged += SimViewModel_SelectedTimeChanged;
        outputModule.OutputStarted += OutputModule_OutputStarted;
        outputModule.OutputCompleted += OutputModule_OutputEnded;
        outputModule.OutputError += OutputModule_OutputError;
    }

    /// <summary>
    /// Gets the tabs displayed below the map/plot area.
    /// </summary>
    public ObservableRangeCollection<ContextItemViewModel> ContextTabs => contextTabs;

    public int SelectedContextTabIndex
    {
        get => selectedContextTabIndex;

        set
        {
            // Negative values become 0, e.g. an IndexOf result of -1 selects the first tab.
            selectedContextTabIndex = Math.Max(0, value);
            OnPropertyChangedUI("SelectedContextTabIndex", InvokeMode.Async);
            // Activation runs after the index is stored, so SelectedContextTab already returns the
            // new tab.
            PerformChangeOfContextTab();
        }
    }

    /// <summary>
    /// Gets the selected context tab.
    /// </summary>
    public ContextItemViewModel SelectedContextTab => ContextTabs.Count > 0 ? ContextTabs[SelectedContextTabIndex] : null;

    /// <summary>
    /// Gets or sets the currently displayed context in the map/plot area.
    /// </summary>
    public Context Context
    {
        get => context;

        private set
        {
            if (context != value)
            {
                context = value;
                OnPropertyChangedUI("Context", InvokeMode.Async);
                UpdateContextTabs();
            }
        }
    }

    /// <summary>
    /// Gets the scenario route view model.
    /// </summary>
    public ScenarioRouteViewModel ScenarioRouteViewModel => scenarioRouteViewModel;

    /// <summary>
    /// Gets the almanacs view model.
    /// </summary>
    public AlmanacsViewModel AlmanacsViewModel => almanacsViewModel;

    /// <summary>
    /// Gets the satellites view model.
    /// </summary>
    public SatellitesViewModel SatellitesViewModel => satellitesViewModel;

    /// <summary>
    /// Gets the create view model.
    /// </summary>
    public CreateViewModel CreateViewModel => createViewModel;

    /// <summary>
    /// The one tab that comes and goes within a context, depending on marker selection and timeline
    /// events.
    /// </summary>
    public WaypointOverviewViewModel WaypointOverviewViewModel => waypointOverviewViewModel;

    /// <summary>
    /// Gets the live output view model.
    /// </summary>
    public ProgressContextViewModel LiveOutputViewModel { get; private set; }

    /// <summary>
    /// Ensures the provided <paramref name="tab"/> is selected.
    /// </summary>
    /// <param name="tab">Tab to switch to.</param>
    /// <remarks>
    /// If <paramref name="tab"/> is <c>null</c>, it will switch to the first tab instead.
    /// </remarks>
    public void SelectContextTab(ContextItemViewModel tab)
    {
        // A tab not present in the list gives IndexOf -1, which is clamped to 0, so unknown and
        // null tabs both fall back to the first tab.
        SelectedContextTabIndex = Math.Max(0, tab != null ? ContextTabs.IndexOf(tab) : 0);
    }

    /// <summary>
    /// Selects the scenario route tab if the given tab index is no longer valid.
    /// </summary>
    private void EnsureEditorClosed(int tabIndex)
    {
        // Example: in the editor the waypoint overview is the fifth tab (index 4); after it is
        // removed Count is 4, so index 4 is out of range and the scenario route tab is selected
        // instead.
        if (tabIndex >= ContextTabs.Count)
        {
            SelectContextTab(ScenarioRouteViewModel);
        }
    }

    private void PerformChangeOfContextTab()
    {
        SelectedContextTab?.OnActivated();
        // The waypoint overview stays open only while it, the scenario route or the satellites tab
        // is selected; switching to any other tab closes it.
        if (ContextTabs.Contains(WaypointOverviewViewModel) && SelectedContextTab != WaypointOverviewViewModel
            && SelectedContextTab != ScenarioRouteViewModel
            && SelectedContextTab != SatellitesViewModel)
        {
            WaypointOverviewViewModel.CloseContextCommand.Execute(null);
        }
    }

    private void UpdateContextTabs()
    {
        // Invoke runs the rebuild synchronously on the UI thread, because the collection is bound
        // to the view and this may be reached from other threads.
        Application.Current.Dispatcher.Invoke(UpdateTabLists);
    }

    protected override void InternalPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.InternalPropertyChanged(sender, e);

        // When the context changes, remove the WaypointOverview tab
        if (e.PropertyName == "Context")
        {
            // Captured before removal because removing the tab changes the list count that
            // EnsureEditorClosed compares against.
            var previousSelectedContextIndex = SelectedContextTabIndex;

            contextTabs.Remove(WaypointOverviewViewModel);

            EnsureEditorClosed(previousSelectedContextIndex);
        }
    }

    protected override void OnFeaturesChanged(object sender, EventArgs e)
    {
        base.OnFeaturesChanged(sender, e);

        // Without the feature, make sure we're not in the XYPF editor mode.
        if (!Features.Contains(Feature.Errors))
        {
            // Without the Errors feature, XYPF editing is not offered, so the scenario falls back
            // to Coordinates mode.
            if (EditedScenario.EditorMode == EditorMode.XYPF)
            {
                EditedScenario.EditorMode = EditorMode.Coordinates;
            }
        }
    }

    private void SimViewModel_SelectedTimeChanged(object sender, TimedMapLocationEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Timeline selections only drive the waypoint tab while editing in Coordinates mode;
            // in every other case the event is ignored.
            if (Context != Context.Editor || EditedScenario.EditorMode != EditorMode.Coordinates)
            {
                return;
            }

            if (e.Location == null)
            {
                // If waypoint overview is selected, select another tab
                if (SelectedContextTab == WaypointOverviewViewModel)
                {
                    SelectContextTab(ScenarioRouteViewModel);
                }

                ContextTabs.Remove(WaypointOverviewViewModel);
            }
            else
            {
                if (!ContextTabs.Contains(WaypointOverviewViewModel))
                {
                    ContextTabs.Add(WaypointOverviewViewModel);
                }

                // The satellites tab is left selected even when ShowEditor asks for the editor, so
                // a user viewing satellites is not pulled away.
                if (e.ShowEditor && SelectedContextTab != WaypointOverviewViewModel && SelectedContextTab != satellitesViewModel)
                {
                    SelectContextTab(WaypointOverviewViewModel);
                }
            }
        });
    }

    private void OutputModule_OutputEnded(object sender, OutputCompletedEventArgs e)
    {
        // The null check makes a second completion or error event a no-op after the first has
        // disposed the live view.
        if (LiveOutputViewModel != null)
        {
            LiveOutputViewModel?.Dispose();
            LiveOutputViewModel = null;
            // The disposal above runs on the calling thread; only the tab and context changes are
            // marshalled to the UI thread.
            Application.Current.Dispatcher.Invoke(EndOutput);
        }
    }

    private void OutputModule_OutputError(object sender, OutputErrorEventArgs e)
    {
        // An error is treated as a completion with ClosingReason.Error; OutputModule_OutputEnded
        // does not read the event arguments, so both paths end output the same way.
        OutputModule_OutputEnded(sender, new OutputCompletedEventArgs(Melmevo.Gnss.SatGen.ClosingReason.Error, null));
    }

    protected override void DisposeVM()
    {
        // Unsubscribing stops the output and timeline sources from calling into this view model
        // after disposal.
        outputModule.OutputCompleted -= OutputModule_OutputEnded;
        outputModule.OutputStarted -= OutputModule_OutputStarted;
        outputModule.OutputError -= OutputModule_OutputError;
        simViewModel.SelectedTimeChanged -= SimViewModel_SelectedTimeChanged;

        base.DisposeVM();
    }

    private void UpdateTabLists()
    {
        contextTabs.Clear();

        switch (Context)
        {
            case Context.Editor:
                contextTabs.AddRange(new ContextItemViewModel[] { ScenarioRouteViewModel, AlmanacsViewModel, SatellitesViewModel, CreateViewModel });
                // In the editor, the waypoint overview tab is included only when there are at
                // least two markers and at least one of them is selected.
                if (EditedMapModel.Markers.Count > 1)
                {
                    if (EditedMapModel.Markers.Any(m => m.IsSelected))
                    {
                        contextTabs.Add(WaypointOverviewViewModel);
                    }
                }

                SelectContextTab(ScenarioRouteViewModel);
                break;

            case Context.Output:
                // The output context keeps the four editor tabs and adds the live output view as a
                // fifth tab, which then becomes the selection.
                contextTabs.AddRange(new ContextItemViewModel[] { ScenarioRouteViewModel, AlmanacsViewModel, SatellitesViewModel, CreateViewModel, LiveOutputViewModel });
                SelectContextTab(LiveOutputViewModel);
                break;
        }
    }

    private void EndOutput()
    {
        // Switching to Editor rebuilds the tabs and selects the scenario route; the next line then
        // overrides that so the Create tab is active after output ends.
        Context = Context.Editor;
        SelectContextTab(CreateViewModel);
    }
}
