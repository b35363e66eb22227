namespace Melmevo.SatGen;

/// <summary>
/// The RF mode the program generates for. In GPS-only mode there is a single GPS frequency, so the
/// dual-frequency ionospheric model cannot be edited (AtmosphereSettingsViewModel). Stored as an int
/// in the user settings, so the numbers stay as they are.
/// </summary>
internal enum RFMode
{
    MultiConstellation = 0,
    GpsOnly = 1
}
