using System.Threading;
using Melmevo.SatGen.Core;

internal partial class ScenarioRouteViewModel2
{
    /// <summary>
    /// The position on the generated route at the elapsed time [s].
    /// </summary>
    public PositionAlongRoute ComputeLocationAtTime(double elapsedTime)
    {
        return this.trajectoryService.GetPositionAlongRoute(elapsedTime, this.simulation.EditedRoute);
    }

    /// <summary>
    /// The position at the elapsed time [s] (with no route generated: at rest at the default location, as
    /// TrajectoryService gives it).
    /// </summary>
    public PositionAlongRoute GetPositionAlongRoute(double elapsedTime)
    {
        return this.ComputeLocationAtTime(elapsedTime);
    }

    /// <summary>
    /// The position at the waypoint of the marker (its number on the route); none while no route has been
    /// generated or the route has no such waypoint.
    /// </summary>
    public PositionAlongRoute? GetPositionAlongRoute(int markerId)
    {
        var waypoint = this.GetWaypointOnRoute(markerId);
        if (waypoint == null)
        {
            return null;
        }

        return this.trajectoryService.GetPositionAlongRoute(waypoint, this.EditedScenario, this.simulation.EditedRoute);
    }

    /// <summary>
    /// The route applicator's first step, after the requested delay: the route is now being generated
    /// (SimulationModel clears the waiting flag).
    /// </summary>
    private void ApplyTrajectoryDispatchWithDelay(CancellationTokenSource actionData)
    {
        this.simulation.IsGeneratingRoute = true;
    }

    /// <summary>
    /// The route applicator's main step: the scenario properties buffered while waiting (SetPendingValue) are
    /// written to the scenario before the route is generated from it.
    /// </summary>
    private void ApplyTrajectoryWithDelay(CancellationTokenSource actionData)
    {
        if (actionData.IsCancellationRequested)
        {
            return;
        }

        this.ApplyScenarioProperties();
    }
}
