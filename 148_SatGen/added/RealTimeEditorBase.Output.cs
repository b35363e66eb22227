using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;

/// <summary>
/// The real-time map that an editor shows while a live output runs: made when the output starts, moved along
/// the route as the output progresses, and taken down when it completes or fails.
/// </summary>
internal abstract partial class RealTimeEditorBase
{
    /// <summary>
    /// The scenario's start time as the real-time map's header shows it.
    /// </summary>
    public string StartSimulationTimeString => this.EditedScenario.SimulationTime.ToString("G", CultureInfo.CurrentCulture);

    /// <summary>
    /// A live output of this editor's mode started (or the output's state changed): the real-time map is made
    /// once, on the UI thread, and set up when its view has loaded (RealTimeMapViewModel_Loaded).
    /// </summary>
    private void OutputViewModel_OnStart(object sender, OutputStartedEventArgs e)
    {
        if (this.EditorMode != this.EditedScenario.EditorMode || !e.Success)
        {
            return;
        }

        if (!SerialPortFinder.IsLiveOutputActive(this.outputService) || this.RealTimeMapViewModel != null)
        {
            return;
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            var (mapModel, service, viewModel) = this.editor.CreateMapViewModel<RealTimeMapViewModel>();
            this.realTimeMapModel = mapModel;
            this.mapService = service;
            viewModel.Loaded += this.RealTimeMapViewModel_Loaded;
            this.RealTimeMapViewModel = viewModel;
        });
    }

    /// <summary>
    /// The output moved on: the real-time map's arrow goes to the route's position at the simulated time from
    /// the start, leaving a trail where the settings ask for one.
    /// </summary>
    private void OutputViewModel_OnProgressChanged(object sender, OutputProgressChangedEventArgs e)
    {
        if (this.EditorMode != this.EditedScenario.EditorMode || !this.isRealTimeMapLoaded || this.RealTimeMapViewModel == null)
        {
            return;
        }

        var location = this.routeGenerator.GetPositionAlongRoute(e.SimulatedTimeFromStart.Seconds).Location;
        Application.Current.Dispatcher.Invoke(() =>
        {
            var realTimeMap = this.RealTimeMapViewModel;
            if (realTimeMap == null)
            {
                return;
            }

            realTimeMap.CentreOnArrow = Melmevo.SatGen.ViewModelLocator.AppSettings.CenterOnCurrentLocation;
            realTimeMap.UpdatePosition(location);
            if (realTimeMap.ShowTrail)
            {
                realTimeMap.UpdateTrail(location);
            }
        });
    }

    /// <summary>
    /// The output completed or failed: the real-time map is taken down once any disposal in progress ends.
    /// </summary>
    private void TaskCompletedHandler()
    {
        if (this.RealTimeMapViewModel == null)
        {
            return;
        }

        _ = Task.Run(this.WhileDisposingWait);
    }

    /// <summary>
    /// The route generator changed the route: a new route is redrawn, and the markers and waypoints drawn over
    /// it again.
    /// </summary>
    private void HandleLocationChanged(object sender, RouteChangedEventArgs e)
    {
        if (this.EditorMode != this.EditedScenario.EditorMode)
        {
            return;
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            if (e.Reset)
            {
                this.RedrawRoute();
            }

            this.UpdateOverlay(false, true, true, false);
        });
    }
}
