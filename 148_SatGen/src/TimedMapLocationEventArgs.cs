using System;

using Melmevo.SatGen;

/// <summary>
/// Event arguments for when a location is changed at a given elapsed time.
/// </summary>
internal partial class TimedMapLocationEventArgs : System.EventArgs
{
    /// <summary>
    /// Readonly fields can only be set while constructing, so the event data cannot change after it
    /// is raised.
    /// </summary>
    private readonly double? elapsedTime;
    private readonly MapLocationViewModel location;
    private readonly bool centreOnMap;
    private readonly bool showEditor;

    /// <summary>
    /// Gets the elapsed time.
    /// </summary>
    public double? ElapsedTime => elapsedTime;

    /// <summary>
    /// Gets the map location view model object that the events are surrounding.
    /// </summary>
    public MapLocationViewModel Location => location;

    /// <summary>
    /// Gets whether the map should be moved to the location.
    /// </summary>
    public bool CentreOnMap => centreOnMap;

    /// <summary>
    /// Gets whether to show the editor.
    /// </summary>
    public bool ShowEditor => showEditor;
}
