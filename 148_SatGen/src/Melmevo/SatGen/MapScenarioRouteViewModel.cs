/*
 * Drives the route editor used when a route is drawn on the map or generated, as a specialisation
 * of the shared simulation settings view model. Most settings forward straight to the undo history
 * or to the smoothing and curve detection algorithm objects and raise a UI change. Changing an
 * algorithm parameter re-assigns the matching apply flag so the undo history receives it again.
 * Waypoint list commands act on MapLocationViewModel parameters through the location source. When
 * the scenario holds an orbital trajectory, an OrbitalTrajectoryViewModel is created and watched;
 * its changes, and changes to dynamics or simulation time, schedule a timer that writes the orbit
 * parameters back to the scenario, with a flag stopping re-entry while that save runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Melmevo.MapsLibrary.Win;
using Melmevo.MapsLibrary.Win;
using Melmevo.Kinematics;
using Melmevo.Maths;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    internal class MapScenarioRouteViewModel : SimulationSettingsViewModel
    {
        /// <summary>
        /// Runs CreateOrbitalTrajectoryAsync when scheduled; each orbital parameter change,
        /// dynamics change or simulation time change schedules it again with a 250 ms delay.
        /// </summary>
        private readonly CoefficientTimer _orbitalTrajectoryTimer;
        /// <summary>
        /// True only while SetOrbitParameters is saving; during that time SetOrbitParameters and
        /// RefreshOrbitalTrajectory return early, so scenario events raised by the save cannot
        /// start a second save or dispose or recreate the orbital view model mid-save.
        /// </summary>
        private bool _isSavingOrbitalTrajectory;
        /// <summary>
        /// Null unless the edited scenario holds orbital trajectory data; created and disposed only
        /// by RefreshOrbitalTrajectory.
        /// </summary>
        private OrbitalTrajectoryViewModel _orbitalTrajectoryViewModel;
        private readonly ICommand _selectWaypoint;
        private readonly ICommand _editWaypoint;
        private readonly ICommand _deleteWaypoint;
        private readonly ICommand _editDelay;
        private readonly ICommand _applyUseElevationToAll;
        private readonly ICommand _applyDefaultTargetSpeedToAll;
        private readonly ICommand _applyDefaultApexDistanceLimitToAll;
        private readonly ICommand _generateOrbitalTrajectory;

        public MapScenarioRouteViewModel(SimulationModel simulationModel,
                                         RouteMapViewModel routeMapViewModel,
                                         ScenarioRouteViewModel2 scenarioRouteViewModel,
                                         ImportViewModel importViewModel,
                                         OutputViewModel outputViewModel) :
            base(simulationModel, routeMapViewModel, scenarioRouteViewModel, importViewModel, outputViewModel)
        {
            // The timer's action is CreateOrbitalTrajectoryAsync, which calls SetOrbitParameters
            // without using the cancellation source it receives.
            _orbitalTrajectoryTimer = new CoefficientTimer(nameof(CreateOrbitalTrajectoryAsync),
                                                           250,
                                                           new CoefficientTimer.TimedAction(CreateOrbitalTrajectoryAsync, null),
                                                           null,
                                                           null,
                                                           null);

            _selectWaypoint = new RelayCommand(SegmentList_Selected);
            _editWaypoint = new RelayCommand(SegmentList_Edit);
            _deleteWaypoint = new RelayCommand(SegmentList_Delete);
            _editDelay = new RelayCommand(SegmentList_EditDelay);
            _applyUseElevationToAll = new RelayCommand(ApplyUseElevationToAll_Executed, ApplyUseElevationToAll_CanExecute);
            _applyDefaultTargetSpeedToAll = new RelayCommand(ApplyDefaultTargetSpeedToAll_Executed);
            _applyDefaultApexDistanceLimitToAll = new RelayCommand(ApplyDefaultApexDistanceLimitToAll_Executed);
            _generateOrbitalTrajectory = new RelayCommand(ApplyOrbitalTrajectory_Executed);
        }

        public OrbitalTrajectoryViewModel OrbitalTrajectoryViewModel
        {
            get => _orbitalTrajectoryViewModel;
            // A plain setter with no change notification; RefreshOrbitalTrajectory raises the
            // notifications itself after assigning.
            set => _orbitalTrajectoryViewModel = value;
        }

        public bool IsOrbitalTrajectory
        {
            // False when there is no imported trajectory data, since the null-conditional access
            // yields null, which does not equal OrbitalTrajectory.
            get => EditedScenario.ImportedTrajectoryData?.DataType == ImportedTrajectoryData.ImportedDataType.OrbitalTrajectory;
        }

        /// <summary>Gets or sets whether the route breakdown should be shown when a route has been loaded or waypoints
        /// are edited, this is <see langword="true"/> if the route breakdown should be shown; otherwise
        /// <see langword="false"/></summary>
        public bool ShowRouteBreakdown
        {
            get => UndoHistory.ShowRouteBreakdown;

            set
            {
                // Unlike the smoothing and curve detection flags, this one only writes and
                // notifies when the value actually changes.
                if (value != UndoHistory.ShowRouteBreakdown)
                {
                    UndoHistory.ShowRouteBreakdown = value;
                    OnPropertyChangedUI(nameof(ShowRouteBreakdown));
                }
            }
        }

        /// <summary>Gets or sets whether the route smoothing should be applied to the imported route, this is
        /// <see langword="true"/> if the route should be smoothed; otherwise <see langword="false"/></summary>
        public bool ApplyRouteSmoothing
        {
            get => UndoHistory.ApplyRouteSmoothing;

            set
            {
                // No equality check here: assigning the current value still writes it to the undo
                // history and raises the notification, which the algorithm parameter setters below
                // rely on to force the route to be processed again.
                UndoHistory.ApplyRouteSmoothing = value;
                OnPropertyChangedUI(nameof(ApplyRouteSmoothing));
            }
        }

        /// <summary>Gets or sets whether the curve detection should be applied to the imported route, this is
        /// <see langword="true"/> if the curve detection should be applied; otherwise <see langword="false"/></summary>
        public bool ApplyCurveDetection
        {
            get => UndoHistory.ApplyCurveDetection;

            set
            {
                UndoHistory.ApplyCurveDetection = value;
                OnPropertyChangedUI(nameof(ApplyCurveDetection));
            }
        }

        /// <summary>Gets or sets the maximum amount of smoothing that will be applied to the imported route</summary>
        public double RouteSmoothing_MaxSmoothing
        {
            get => RouteSmoothingAlgorithm.MaxSmoothing;

            set
            {
                // Only a real change updates the algorithm and triggers reprocessing; setting the
                // same value again does nothing.
                if (value != RouteSmoothingAlgorithm.MaxSmoothing)
                {
                    RouteSmoothingAlgorithm.MaxSmoothing = value;
                    OnPropertyChangedUI(nameof(RouteSmoothing_MaxSmoothing));

                    // Force update of route smoothing
                    ApplyRouteSmoothing = ApplyRouteSmoothing;
                }
            }
        }

        /// <summary>Gets or sets the minimum amount of smoothing that will be applied to the imported route</summary>
        public double RouteSmoothing_MinSmoothing
        {
            get => RouteSmoothingAlgorithm.MinSmoothing;

            set
            {
                if (value != RouteSmoothingAlgorithm.MinSmoothing)
                {
                    RouteSmoothingAlgorithm.MinSmoothing = value;
                    OnPropertyChangedUI(nameof(RouteSmoothing_MinSmoothing));

                    // Force update of route smoothing
                    ApplyRouteSmoothing = ApplyRouteSmoothing;
                }
            }
        }

        /// <summary>Gets or sets the variation of smoothing applied based on the acceleration delta between previous,
        /// current, and next points.</summary>
        public double RouteSmoothing_Variation
        {
            get => RouteSmoothingAlgorithm.Variation;

            set
            {
                if (value != RouteSmoothingAlgorithm.Variation)
                {
                    RouteSmoothingAlgorithm.Variation = value;
                    OnPropertyChangedUI(nameof(RouteSmoothing_Variation));

                    // Force update of route smoothing
                    ApplyRouteSmoothing = ApplyRouteSmoothing;
                }
            }
        }

        /// <summary>Gets or sets the distance from an admissible height on the straight line between a set of points</summary>
        public double CurveDetection_CurveErrorThreshold
        {
            get => CurveDetectionAlgorithm.CurveErrorThreshold;

            set
            {
                if (value != CurveDetectionAlgorithm.CurveErrorThreshold)
                {
                    // Curve detection parameters follow the same pattern as the smoothing ones,
                    // but re-assign ApplyCurveDetection instead of ApplyRouteSmoothing.
                    CurveDetectionAlgorithm.CurveErrorThreshold = value;
                    OnPropertyChangedUI(nameof(CurveDetection_CurveErrorThreshold));

                    // Force update of curve detection
                    ApplyCurveDetection = ApplyCurveDetection;
                }
            }
        }

        /// <summary>Gets or sets the maximum angle delta that indicates that the data has been decimated</summary>
        public double CurveDetection_MaxAngleThreshold
        {
            get => CurveDetectionAlgorithm.MaxAngleThreshold;

            set
            {
                if (value != CurveDetectionAlgorithm.MaxAngleThreshold)
                {
                    CurveDetectionAlgorithm.MaxAngleThreshold = value;
                    OnPropertyChangedUI(nameof(CurveDetection_MaxAngleThreshold));

                    // Force update of curve detection
                    ApplyCurveDetection = ApplyCurveDetection;
                }
            }
        }

        /// <summary>Gets or sets the diff from an admissible heading on the straight line between a set of points</summary>
        public double CurveDetection_AreaDiffThreshold
        {
            get => CurveDetectionAlgorithm.AreaDiffThreshold;

            set
            {
                if (value != CurveDetectionAlgorithm.AreaDiffThreshold)
                {
                    CurveDetectionAlgorithm.AreaDiffThreshold = value;
                    OnPropertyChangedUI(nameof(CurveDetection_AreaDiffThreshold));

                    // Force update of curve detection
                    ApplyCurveDetection = ApplyCurveDetection;
                }
            }
        }

        public string RouteWaypointsCount
        {
            // When the undo history has no waypoint list yet, the count shown is 0 instead of
            // failing on null.
            get => string.Format(Resources.ScenarioRoute_WaypointCount_Format, UndoHistory.RouteWaypoints?.Count ?? 0);
        }

        #region Commands

        public ICommand SelectWaypointCommand
        {
            get => _selectWaypoint;
        }

        public ICommand EditWaypointCommand
        {
            get => _editWaypoint;
        }

        public ICommand DeleteWaypointCommand
        {
            get => _deleteWaypoint;
        }

        public ICommand EditDelayCommand
        {
            get => _editDelay;
        }

        public ICommand ApplyUseElevationToAllCommand
        {
            get => _applyUseElevationToAll;
        }

        public ICommand ApplyDefaultTargetSpeedToAllCommand
        {
            get => _applyDefaultTargetSpeedToAll;
        }

        public ICommand ApplyDefaultApexDistanceLimitToAllCommand
        {
            get => _applyDefaultApexDistanceLimitToAll;
        }

        public ICommand GenerateOrbitalTrajectoryCommand
        {
            get => _generateOrbitalTrajectory;
        }

        #endregion

        protected override void UpdateSpeedFromDynamics()
        {
            // Static dynamics leave the target speed untouched and show no prompt.
            if (EditedScenario.Dynamics == Core.Dynamics.Static)
            {
                return;
            }

            // The horizontal velocity from the scenario's dynamics goes through TransportHelper's
            // conversion, and the converted value is the one shown in the confirmation message.
            double kmh = TransportHelper.GetDynamics(EditedScenario).HorizontalVelocity;
            double mps = TransportHelper.MetersPerSecondToKilometersPerHour(ref kmh);

            // The base update runs only if the user answers Yes; any other answer leaves the speed
            // as it was.
            if (ViewModelLocator.Messenger.ShowConfirmation(string.Format(Resources.Dynamics_ApplyTargetSpeed, mps)) == MessageResult.Yes)
            {
                base.UpdateSpeedFromDynamics();
            }
        }

        #region Map

        private void SegmentList_Selected(object commandParameter)
        {
            // Non-location parameters are ignored; selecting from the list passes false for the
            // two flags that editing passes as true.
            if (commandParameter is MapLocationViewModel location)
            {
                LocationSource.SelectLocation(location, false, false, true);
            }
        }

        private void SegmentList_Edit(object commandParameter)
        {
            if (commandParameter is MapLocationViewModel location)
            {
                LocationSource.SelectLocation(location, true, true, true);
            }
        }

        private void SegmentList_Delete(object commandParameter)
        {
            // Locations without a marker are ignored, since removal goes through the map service
            // by marker.
            if (commandParameter is MapLocationViewModel locationToDelete && locationToDelete.marker is not null)
            {
                locationToDelete.marker.IsSelected = false;

                LocationSource.MapService.RemoveMarker(locationToDelete.marker);
            }
        }

        private void SegmentList_EditDelay(object commandParameter)
        {
            // Switches to tab 1 and does not use the parameter, so no particular waypoint is
            // opened.
            SelectedTabIndex = 1;
        }

        private void ApplyUseElevationToAll_Executed(object commandParameter)
        {
            ApplyElevationToLocations();
        }

        private bool ApplyUseElevationToAll_CanExecute(object commandParameter)
        {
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

        /// <summary>
        /// Runs the same save as the timer, but at once instead of after the scheduled delay.
        /// </summary>
        private void ApplyOrbitalTrajectory_Executed(object commandParameter)
        {
            SetOrbitParameters();
        }

        #endregion

        #region Orbital Trajectory

        private void OrbitalTrajectoryViewModel_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the orbital view model, whatever its name, schedules a save
            // 250 ms later.
            _orbitalTrajectoryTimer.Schedule(TimeSpan.FromMilliseconds(250));
        }

        private void SetOrbitParameters()
        {
            // A call made while a save is already running returns without saving again.
            if (_isSavingOrbitalTrajectory)
            {
                return;
            }

            _isSavingOrbitalTrajectory = true;
            // Does nothing when no orbital view model exists; the flag is still set and cleared
            // around the call.
            OrbitalTrajectoryViewModel?.SaveToScenario(EditedScenario, SimulationOptionsSource);
            _isSavingOrbitalTrajectory = false;
        }

        private void CreateOrbitalTrajectoryAsync(CancellationTokenSource cancellationToken)
        {
            SetOrbitParameters();
        }

        #endregion

        protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.EditedScenario_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(Scenario.Dynamics):
                case nameof(Scenario.SimulationTime):
                    // Only acts when an orbital trajectory view model exists; for other scenarios
                    // these two properties need nothing more here.
                    if (OrbitalTrajectoryViewModel != null)
                    {
                        // The simulation time is copied into the orbital view model only when it
                        // allows it, but the save is scheduled either way.
                        if (OrbitalTrajectoryViewModel.CanSetSimulationTime)
                        {
                            OrbitalTrajectoryViewModel.SimulationTime = EditedScenario.SimulationTime;
                        }
                        _orbitalTrajectoryTimer.Schedule(TimeSpan.FromMilliseconds(250));
                    }
                    break;

                case nameof(Scenario.ImportedTrajectoryData):
                    // A change of imported data can turn an orbital trajectory on or off, so the
                    // orbital view model is created or disposed to match.
                    RefreshOrbitalTrajectory();
                    break;
            }
        }

        protected override void RefreshEditedScenario()
        {
            base.RefreshEditedScenario();
            // After the base refresh the orbital view model is brought in line with the edited
            // scenario's imported data.
            RefreshOrbitalTrajectory();
        }

        protected override void OnHistoryChanged(object sender, RouteChangedEventArgs e)
        {
            base.OnHistoryChanged(sender, e);

            // While a route is being generated the waypoint count notification is skipped; the
            // displayed count catches up on a later history change.
            if (simulation.IsGeneratingRoute)
            {
                return;
            }

            OnPropertyChangedUI(nameof(RouteWaypointsCount));
        }

        protected override void OnScenarioChanged(object sender, MarkerEventArgs e)
        {
            base.OnScenarioChanged(sender, e);

            // Only the route generator editor mode reacts here; trajectory mode is handled by the
            // import view model.
            if (EditedScenario.EditorMode != EditorMode.RouteGenerator)
            {
                return;
            }

            switch (e.Event)
            {
                case MarkerEventArgs.EventKind.ImportModeChanged:
                case MarkerEventArgs.EventKind.ImportStatus:
                case MarkerEventArgs.EventKind.ImportedTrajectoryDataChanged:
                    // The view moves to tab 0 only once an import has completed; events for an
                    // import that has not completed leave the selected tab as it is.
                    if (SimulationOptionsSource.ImportStatus == ImportStatus.Completed)
                    {
                        SelectedTabIndex = 0;
                    }
                    break;
            }
        }

        private void RefreshOrbitalTrajectory()
        {
            // Skips while SetOrbitParameters is saving, so the view model being saved is not
            // disposed or replaced by events the save raises.
            if (OrbitalTrajectoryViewModel != null && _isSavingOrbitalTrajectory)
            {
                return;
            }

            // The scenario is no longer orbital: the handler is detached before disposing, so the
            // disposed view model can no longer schedule the timer, then the field is cleared and
            // both properties are notified.
            if (!IsOrbitalTrajectory && OrbitalTrajectoryViewModel != null)
            {
                OrbitalTrajectoryViewModel.PropertyChanged -= OrbitalTrajectoryViewModel_ValueChanged;
                OrbitalTrajectoryViewModel.Dispose();
                OrbitalTrajectoryViewModel = null;

                OnPropertyChangedUI(nameof(IsOrbitalTrajectory));
                OnPropertyChangedUI(nameof(OrbitalTrajectoryViewModel));
                return;
            }

            // The scenario has become orbital: a view model is built from the scenario and its
            // handler attached. In the remaining cases, orbital with a view model or neither,
            // nothing changes.
            if (IsOrbitalTrajectory && OrbitalTrajectoryViewModel == null)
            {
                OrbitalTrajectoryViewModel = new OrbitalTrajectoryViewModel(EditedScenario);
                OnPropertyChangedUI(nameof(IsOrbitalTrajectory));
                OnPropertyChangedUI(nameof(OrbitalTrajectoryViewModel));
                OrbitalTrajectoryViewModel.PropertyChanged += OrbitalTrajectoryViewModel_ValueChanged;
            }
        }
    }
}
