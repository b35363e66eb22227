using System;

using Melmevo.SatGen;

/// <summary>
/// Event arguments for when a location (Map Route or Map Location) is changed.
/// </summary>
internal class MapLocationEventArgs : System.EventArgs
{
    /// <summary>
    /// Creates a new MapLocationEventArgs
    /// </summary>
    /// <param name="location">The view model object that the events are surrounding.</param>
    /// <param name="centreOnMap">True if the map should be adjusted to the current location.</param>
    /// <param name="showEditor">True if the editor should be shown i.e. not an add marker operation.</param>
    public MapLocationEventArgs(MapLocationViewModel location, bool centreOnMap, bool showEditor)
    {
        // All three values are fixed here and the properties are get-only, so every handler sees
        // the same location and flags.
        Location = location;
        CentreOnMap = centreOnMap;
        ShowEditor = showEditor;
    }

    /// <summary>
    /// Gets the map location view model object that the events are surrounding.
    /// </summary>
    public MapLocationViewModel Location { get; }

    /// <summary>
    /// Gets whether the map should be moved to the location.
    /// </summary>
    public bool CentreOnMap { get; }

    /// <summary>
    /// Gets whether to show the editor.
    /// </summary>
    public bool ShowEditor { get; }
}
