/*
 * Adapts the shared simulation settings view model to routes built from imported files. The import
 * mode decides whether altitude comes from the scenario and whether the trajectory may be
 * modified. Three commands forward to base-class helpers that apply elevation, target speed and
 * apex distance limit to the locations, and two import options trigger a graph refresh. Scenario
 * events received in trajectory editor mode bring the view back to the first tab.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Melmevo.MapsLibrary.Win;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    partial class ImportScenarioRouteViewModel : SimulationSettingsViewModel
    {
        /// <summary>
        /// Created once in the constructor and exposed through read-only properties, so bindings
        /// always see the same command instances.
        /// </summary>
        private readonly ICommand _applyUseElevationToAll;
        private readonly ICommand _applyDefaultTargetSpeedToAll;
        private readonly ICommand _applyDefaultApexDistanceLimitToAll;

        public ImportScenarioRouteViewModel(SimulationModel simulationModel,
                                            RouteMapViewModel routeMapViewModel,
                                            ScenarioRouteViewModel2 scenarioRouteViewModel,
                                            ImportViewModel importViewModel,
                                            OutputViewModel outputViewModel) :
            base(simulationModel, routeMapViewModel, scenarioRouteViewModel, importViewModel, outputViewModel)
        {
            // Only the elevation command has a CanExecute check; the other two can always run.
            _applyUseElevationToAll = new RelayCommand(ApplyUseElevationToAll_Executed, ApplyUseElevationToAll_CanExecute);
            _applyDefaultTargetSpeedToAll = new RelayCommand(ApplyDefaultTargetSpeedToAll_Executed);
            _applyDefaultApexDistanceLimitToAll = new RelayCommand(ApplyDefaultApexDistanceLimitToAll_Executed);

            // This subscription is how changes to the elevation options in the import view model
            // reach this view model; see ImportViewModel_OnPropertyChanged.
            importViewModel.PropertyChanged += ImportViewModel_OnPropertyChanged;
        }

        /// <summary>
        /// Traced per mode: TimestampedCoordinates follows KmlUseHeightAsStopTime, Tcx24FromCourse
        /// and Gpx give true, and any other mode gives false.
        /// </summary>
        public override bool UseScenarioAltitude =>
            SimulationOptionsSource.ImportMode == ImportMode.TimestampedCoordinates
                ? SimulationOptionsSource.KmlUseHeightAsStopTime
                : SimulationOptionsSource.ImportMode == ImportMode.Tcx24FromCourse ? true : SimulationOptionsSource.ImportMode == ImportMode.Gpx; // Use height profile graph for "Tcx24FromCourse" and Gpx route files

        /// <summary>
        /// True only for TimestampedCoordinates and Tcx24FromCourse; Gpx gives false here even
        /// though UseScenarioAltitude is true for it.
        /// </summary>
        public bool CanModifyTrajectory => SimulationOptionsSource.ImportMode == ImportMode.TimestampedCoordinates || SimulationOptionsSource.ImportMode == ImportMode.Tcx24FromCourse;
        
        public ICommand ApplyUseElevationToAllCommand => _applyUseElevationToAll;

        public ICommand ApplyDefaultTargetSpeedToAllCommand => _applyDefaultTargetSpeedToAll;

        public ICommand ApplyDefaultApexDistanceLimitToAllCommand => _applyDefaultApexDistanceLimitToAll;

        protected override void OnScenarioChanged(object sender, MarkerEventArgs e)
        {
            base.OnScenarioChanged(sender, e);

            // Events are ignored unless the scenario is in trajectory editor mode, so tabs are not
            // moved while another editor mode is active.
            if (EditedScenario.EditorMode != EditorMode.Trajectory)
            {
                return;
            }

            switch (e.Event)
            {
                // Any of these three import events resets the view to tab 0 whatever the import
                // status, unlike the route generator version, which waits for a completed import.
                case MarkerEventArgs.EventKind.ImportModeChanged:
                case MarkerEventArgs.EventKind.ImportStatus:
                case MarkerEventArgs.EventKind.ImportedTrajectoryDataChanged:
                    SelectedTabIndex = 0;
                    break;
            }
        }

        private void ImportViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ImportViewModel.UseElevationTrajectory):
                    // Raising a change for the command property makes bindings read it again after
                    // the elevation option changes; the tolerance case below only needs the graph
                    // redrawn.
                    OnPropertyChangedUI(nameof(ApplyUseElevationToAllCommand));
                    RefreshGraph();
                    break;

                case nameof(ImportViewModel.UseElevationTrajectoryTolerance):
                    RefreshGraph();
                    break;
            }
        }

        protected override void DisposeVM()
        {
            SimulationOptionsSource.PropertyChanged -= ImportViewModel_OnPropertyChanged;
            base.DisposeVM();
        }

        private void ApplyUseElevationToAll_Executed(object commandParameter)
        {
            ApplyElevationToLocations();
        }

        private bool ApplyUseElevationToAll_CanExecute(object commandParameter)
        {
            // The elevation command is enabled only while IsDongleConnected is true.
            return IsDongleConnected;
        }

        private void ApplyDefaultTargetSpeedToAll_Executed(object commandParameter)
        {
            ApplyTargetSpeedToLocations();
        }

        private void ApplyDefaultApexDistanceLimitToAll_Executed(object commandParameter)
        {
            ApplyApexDistanceLimitToLocations();
        }
    }
}
