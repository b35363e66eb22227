/*
 * Scenario editor view model that holds the map toolbar, script editor and import settings view
 * models it is given, and builds the commands the editor view binds to. All four timeline step
 * commands go through StepTimeline, which moves the timeline's selected time by one minute or
 * three hours. The constructor subscribes to the route map's Initialised event and DisposeVM
 * unsubscribes, so the two must stay paired. Scenario refreshes and simulation property changes
 * are passed on to the UI as EditorMode and DeveloperModeEnabled notifications.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Melmevo.Gnss;
using Melmevo.Maths;
using Melmevo.Core;
using Melmevo.Kinematics;
using Melmevo.Utilities;
using Melmevo.SatGen.Core;
using Melmevo.WPF.Utilities;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Win.ViewModels;

/// <summary>
/// Adds map, timeline and editor panels and their commands on top of the shared scenario editing
/// base.
/// </summary>
internal class EditorViewModel : ScenarioEditorViewModel
{
	/// <summary>
	/// Used for the selected-location check in the cancel command and for the Initialised
	/// subscription.
	/// </summary>
	private readonly RouteMapViewModel routeMapViewModel;
	private readonly SimulationTimelineViewModel timelineViewModel;
	private readonly MapToolbarViewModel mapEditorViewModel;
	private readonly ScriptEditorViewModel2 scriptEditorViewModel;
	private readonly ImportSettingsViewModel importEditorViewModel;
	private readonly ICommand toggleDeveloperModeCommand;
	private readonly ICommand cancelWaypointSelectionCommand;
	private readonly ICommand timelineSmallStepBackwardCommand;
	private readonly ICommand timelineSmallStepForwardCommand;
	private readonly ICommand timelineLargeStepBackwardCommand;
	private readonly ICommand timelineLargeStepForwardCommand;

	public EditorViewModel(SimulationModel model, RouteMapViewModel routeMapViewModel, SimulationTimelineViewModel timelineViewModel, MapToolbarViewModel mapEditorViewModel, ScriptEditorViewModel2 scriptEditorViewModel, ImportSettingsViewModel importEditorViewModel) : base(model)
	{
		this.routeMapViewModel = routeMapViewModel;
		this.timelineViewModel = timelineViewModel;
		this.mapEditorViewModel = mapEditorViewModel;
		this.scriptEditorViewModel = scriptEditorViewModel;
		this.importEditorViewModel = importEditorViewModel;

		// Flips the flag on SatGenSimulationModel itself; the UI hears of it through
		// OnSimulationPropertyChanged.
		this.toggleDeveloperModeCommand = new RelayCommand(_ => SatGenSimulationModel.DeveloperModeEnabled = !SatGenSimulationModel.DeveloperModeEnabled);
		// Cancelling acts on one level at a time: a selected waypoint is cleared first, and only
		// with none selected is the timeline selection cleared.
		this.cancelWaypointSelectionCommand = new RelayCommand(_ =>
			{
				// The check reads the captured constructor argument, but the cancel is sent to the
				// map toolbar's map view model, and only when it is a MapViewModel.
				if (routeMapViewModel.SelectedLocation != null)
				{
					(this.MapEditorViewModel.MapViewModel as MapViewModel)?.CancelWaypointSelection();
				}
				else
				{
					timelineViewModel.SetSelectedTime(null, null);
				}
			});
		// Arguments are (isForward, isSmallStep): small steps are one minute, large steps three
		// hours.
		this.timelineSmallStepBackwardCommand = new RelayCommand(_ => StepTimeline(false, true));
		this.timelineSmallStepForwardCommand = new RelayCommand(_ => StepTimeline(true, true));
		this.timelineLargeStepBackwardCommand = new RelayCommand(_ => StepTimeline(false, false));
		this.timelineLargeStepForwardCommand = new RelayCommand(_ => StepTimeline(true, false));

		// Removed again in DisposeVM; without that, the map view model would keep this instance
		// reachable.
		this.routeMapViewModel.MapViewModel.Initialised += MapViewModel_Initialised;
	}
	
	/// <summary>
	/// Read-only here; the value lives on the edited scenario, and changes reach the view through
	/// RefreshEditedScenario.
	/// </summary>
	public EditorMode EditorMode
	{
		get
		{
			return this.EditedScenario.EditorMode;
		}
	}

	public MapToolbarViewModel MapEditorViewModel
	{
		get
		{
			return this.mapEditorViewModel;
		}
	}

	public ScriptEditorViewModel2 ScriptEditorViewModel
	{
		get
		{
			return this.scriptEditorViewModel;
		}
	}

	public ImportSettingsViewModel ImportEditorViewModel
	{
		get
		{
			return this.importEditorViewModel;
		}
	}

	public ICommand ToggleDeveloperModeCommand
	{
		get
		{
			return this.toggleDeveloperModeCommand;
		}
	}

	public ICommand CancelWaypointSelectionCommand
	{
		get
		{
			return this.cancelWaypointSelectionCommand;
		}
	}

	public ICommand TimelineSmallStepBackwardCommand
	{
		get
		{
			return this.timelineSmallStepBackwardCommand;
		}
	}

	public ICommand TimelineSmallStepForwardCommand
	{
		get
		{
			return this.timelineSmallStepForwardCommand;
		}
	}

	public ICommand TimelineLargeStepBackwardCommand
	{
		get
		{
			return this.timelineLargeStepBackwardCommand;
		}
	}

	public ICommand TimelineLargeStepForwardCommand
	{
		get
		{
			return this.timelineLargeStepForwardCommand;
		}
	}

	/// <summary>
	/// With no selected time the step starts from 0, so a small backward step asks for 0 minus one
	/// minute. No clamping to the timeline range happens here.
	/// </summary>
	public void StepTimeline(bool isForward, bool isSmallStep = true)
	{
		double elapsedTimeDelta = (isSmallStep ? FloatingTime.Minutes(1) : FloatingTime.Hours(3)) * (isForward ? 1 : -1);
		double selectedElapsedTime = this.timelineViewModel.SelectedElapsedTime.HasValue ? this.timelineViewModel.SelectedElapsedTime.Value : 0;

		// The second argument is passed as null, as in the cancel command.
		this.timelineViewModel.SetSelectedTime(selectedElapsedTime + elapsedTimeDelta, null);
	}

	protected override void RefreshEditedScenario()
	{
		base.RefreshEditedScenario();
		// EditorMode has no backing field, so a new scenario must be announced here or the view
		// keeps the old mode.
		RaisePropertyChangedOnUI(nameof(EditorMode));
	}

	protected override void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		base.OnSimulationPropertyChanged(sender, e);
		switch(e.PropertyName)
		{
			case nameof(SatGenSimulationModel.DeveloperModeEnabled):
				// Raised under the same name on this view model so bindings to
				// DeveloperModeEnabled here update when the simulation model changes.
				RaisePropertyChangedOnUI(nameof(SatGenSimulationModel.DeveloperModeEnabled));
				break;
		}
	}

    /// <summary>
    /// Writes the scenario's current mode back into itself once the map is ready, since the getter
    /// reads the same EditedScenario.EditorMode. The value does not change; only whatever the
    /// setter does on assignment takes effect.
    /// </summary>
    private void MapViewModel_Initialised(object sender, EventArgs e)
    {
        this.EditedScenario.EditorMode = this.EditorMode;
    }

    protected override void DisposeVM()
    {
		// Unsubscribes before the base dispose, matching the subscription made in the constructor.
		this.routeMapViewModel.MapViewModel.Initialised -= MapViewModel_Initialised;

		base.DisposeVM();
	}
}
