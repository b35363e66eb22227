/*
 * Toolbar view model for the trajectory-mode map, offering map clearing, zoom-to-markers and
 * creation of an orbital trajectory. The orbital command shows a modal dialog, and the trajectory
 * is saved into the edited scenario only when the dialog asks for it on close. A successful save
 * switches the context tabs to the route view's second tab. Otherwise the current routing mode is
 * assigned again. Several properties pass the base class's scenario and map state on to the view
 * and raise change notifications when that state changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Melmevo.Gnss;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;


internal class MapToolbarViewModel : RealTimeEditorBase
{
	public MapToolbarViewModel(Melmevo.SatGen.Core.SimulationModel dataModel, RouteMapViewModel routeMapViewModel, ScenarioRouteViewModel2 scenarioRouteViewModel, SimulationTimelineViewModel simulationTimelineViewModel, ImportViewModel importViewModel, OutputViewModel outputViewModel) : base(dataModel, routeMapViewModel, scenarioRouteViewModel, simulationTimelineViewModel, outputViewModel)
	{
		this.importViewModel = importViewModel;
		this._clearMapCommand = new RelayCommand(new Action(this.ClearMap), new Func<bool>(this.CanClearMap));
		this.OrbitalTrajectoryCommand = new RelayCommand(new Action(this.RunOrbitalTrajectoryCommand));
	}

	/// <summary>
	/// ShowDialog blocks until the dialog closes, so GenerateTrajectoryOnClose is read after the
	/// user has finished. SaveToScenario is called only when that flag is set, and its result
	/// chooses the branch. The dialog view model is disposed after either branch.
	/// </summary>
	private void RunOrbitalTrajectoryCommand()
	{
		bool flag = false;
		OrbitalTrajectoryViewModel orbitalTrajectoryViewModel = new OrbitalTrajectoryViewModel(this.EditedScenario);
		new OrbitalTrajectoryView(orbitalTrajectoryViewModel).ShowDialog();
		if (orbitalTrajectoryViewModel.GenerateTrajectoryOnClose)
		{
			flag = orbitalTrajectoryViewModel.SaveToScenario(this.EditedScenario, this.importViewModel);
		}
		if (flag)
		{
			ContextTabsViewModel contextTabsViewModel = ViewModelLocator.Get<ContextTabsViewModel>();
			contextTabsViewModel.SelectContextTab(contextTabsViewModel.ScenarioRouteViewModel);
			// Index 1 selects the second tab of the map scenario route view.
			contextTabsViewModel.ScenarioRouteViewModel.MapScenarioRouteViewModel.SelectedTabIndex = 1;
		}
		else
		{
			RoutingModeSelectionViewModel routingModeSelectionViewModel = this.RoutingModeSelectionViewModel;
			if (routingModeSelectionViewModel != null)
			{
				// Assigns the routing mode its own current value, so any work done by that setter
				// runs again after a cancelled or failed save.
				routingModeSelectionViewModel.RoutingMode = routingModeSelectionViewModel.RoutingMode;
			}
		}
		// Raised after either outcome, because creating a trajectory can change whether routing
		// options are valid.
		this.OnPropertyChangedUI("HasValidRoutingOptions", InvokeMode.Invoke);
		orbitalTrajectoryViewModel.Dispose();
	}

	public RoutingModeSelectionViewModel RoutingModeSelectionViewModel
	{
		get
		{
			// Returns null whenever the map view model is not the concrete MapViewModel type, so
			// callers must check for null.
			MapViewModel mapViewModel = this.MapViewModel as MapViewModel;
			if (mapViewModel == null)
			{
				return null;
			}
			return mapViewModel.RoutingModeSelectionViewModel;
		}
	}

	/// <summary>
	/// Enabled only while the toolbar is shown and the scenario has at least one location.
	/// </summary>
	private bool CanClearMap()
	{
		if (this.ShowToolbar)
		{
			return base.EditedScenario.Locations.Count > 0;
		}
		return false;
	}

	/// <summary>
	/// Stores the real-time map view model and raises three change notifications, so ShowToolbar
	/// and the bindings that depend on it refresh.
	/// </summary>
	protected override RealTimeMapViewModel RealTimeMapViewModel
	{
		get
		{
			return this.realTimeMapVm;
		}
		set
		{
			this.realTimeMapVm = value;
			this.OnPropertyChangedUI(StringLookup.LookupString(16554), InvokeMode.Invoke);
			this.OnPropertyChangedUI(StringLookup.LookupString(16698), InvokeMode.Invoke);
			this.OnPropertyChangedUI(StringLookup.LookupString(16695), InvokeMode.Invoke);
		}
	}

	public override EditorMode EditorMode
	{
		get
		{
			return EditorMode.TrajectoryMode;
		}
	}

	public bool CanEdit
	{
		get
		{
			return base.EditedScenario.CanEdit;
		}
	}

	public bool ShowToolbar
	{
		get
		{
			return this.RealTimeMapViewModel == null;
		}
	}

	/// <summary>
	/// False when no trajectory data has been imported; true only for the orbital trajectory data
	/// type.
	/// </summary>
	public bool IsOrbitalTrajectory
	{
		get
		{
			ImportedTrajectoryData importedTrajectoryData = base.EditedScenario.ImportedTrajectoryData;
			return importedTrajectoryData != null && importedTrajectoryData.DataType == ImportedTrajectoryData.ImportedDataType.OrbitalTrajectory;
		}
	}

	/// <summary>
	/// One scenario property raises three UI notifications, and a second raises only the last of
	/// them; all other properties are left to the base handler.
	/// </summary>
	protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		base.EditedScenario_PropertyChanged(sender, e);
		string propertyName = e.PropertyName;
		if (propertyName == StringLookup.LookupString(17711))
		{
			this.OnPropertyChangedUI(StringLookup.LookupString(17711), InvokeMode.Invoke);
			this.OnPropertyChangedUI(StringLookup.LookupString(17669), InvokeMode.Invoke);
			this.OnPropertyChangedUI(StringLookup.LookupString(17779), InvokeMode.Invoke);
			return;
		}
		if (propertyName != StringLookup.LookupString(17703))
		{
			return;
		}
		this.OnPropertyChangedUI(StringLookup.LookupString(17779), InvokeMode.Invoke);
	}

	protected override void RefreshEditedScenario()
	{
		base.RefreshEditedScenario();
		this.OnPropertyChangedUI(StringLookup.LookupString(17735), InvokeMode.Invoke);
		this.OnPropertyChangedUI(StringLookup.LookupString(17749), InvokeMode.Invoke);
		this.OnPropertyChangedUI(StringLookup.LookupString(17825), InvokeMode.Invoke);
	}

	public ICommand ZoomAndCentreMarkersCommand
	{
		get
		{
			return this.MapViewModel.ZoomAndCenterMarkersCommand;
		}
	}

	public ICommand ClearMapCommand
	{
		get
		{
			return this._clearMapCommand;
		}
	}

	public ICommand CreateOrbitalTrajectoryCommand
	{
		get
		{
			return this.OrbitalTrajectoryCommand;
		}
	}

	/// <summary>
	/// The scenario is reset only when the user answers OK in the confirmation dialog.
	/// </summary>
	private void ClearMap()
	{
		if (ViewModelLocator.Messenger.ShowConfirmation(Resources.MessageBox_ClearMapWarning) == MessageResult.OK)
		{
			this.editor.ResetScenario(true);
		}
	}

	private readonly ImportViewModel importViewModel;

	private readonly RelayCommand _clearMapCommand;

	private readonly RelayCommand OrbitalTrajectoryCommand;
}
