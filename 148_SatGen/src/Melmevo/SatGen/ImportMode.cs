namespace Melmevo.SatGen;

/// <summary>
/// Valid import modes
/// </summary>
public enum ImportMode
{
    /// <summary>
    /// Values are implicitly 0 to 3, so reordering entries changes the number behind each mode.
    /// </summary>
    KML,
    NMEA,
    VBOX,
    CSV,
    Gpx,
    Tcx24FromCourse,
    TimestampedCoordinates
}
