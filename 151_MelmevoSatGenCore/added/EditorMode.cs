namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The editor a scenario's trajectory is made in (saved with the scenario). A new scenario starts in
    /// TopPlane; the program's editors name the others.
    /// </summary>
    public enum EditorMode
    {
        TopPlane,
        Standard,
        Custom,
        Coordinates,
        XYPF,
        MapBuilder,
        RouteGenerator,
        Trajectory,
        TrajectoryMode,
        TrackMode,
        KinematicMode,
        SpeedDistanceMode,
        SimulationMode,
        Script,
        Scripting,
        DynamicScript,
        Import,
        ImportFile,
    }
}
