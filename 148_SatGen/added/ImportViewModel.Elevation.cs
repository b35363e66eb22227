using Melmevo.Utilities;

/// <summary>
/// Whether an imported trajectory follows the terrain's elevation, and within what tolerance [m]; the import
/// route page redraws its height profile when either changes (ImportScenarioRouteViewModel).
/// </summary>
internal partial class ImportViewModel
{
    private bool useElevationTrajectory;
    private double useElevationTrajectoryTolerance;

    public bool UseElevationTrajectory
    {
        get => this.useElevationTrajectory;
        set
        {
            this.useElevationTrajectory = value;
            base.OnPropertyChangedUI(nameof(UseElevationTrajectory), InvokeMode.Async);
        }
    }

    public double UseElevationTrajectoryTolerance
    {
        get => this.useElevationTrajectoryTolerance;
        set
        {
            this.useElevationTrajectoryTolerance = value;
            base.OnPropertyChangedUI(nameof(UseElevationTrajectoryTolerance), InvokeMode.Async);
        }
    }
}
