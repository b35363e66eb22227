namespace Melmevo.SatGen
{
    /// <summary>
    /// The map changes after which markers are picked anew (WaypointOverviewViewModel): by ID, when a marker was
    /// added and the markers after it were renumbered. The value is the map change's event kind, as the panel casts
    /// the one to the other.
    /// </summary>
    internal enum SelectionMode
    {
        ID = (int)MarkerEventArgs.EventKind.MarkerAdded
    }
}
