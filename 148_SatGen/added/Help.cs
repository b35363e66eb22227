/// <summary>
/// The online help topics; <see cref="SerialPortFinder.OpenHelpLink"/> appends the name to the help address.
/// </summary>
internal enum Help
{
    AtmosphereSettings,
    FormulaEditor,
    GnssSimWorkbench_Graphics_generating_orbital_trajectories,
    SpeedAndDistanceEditor,
    WaypointEditor
}
