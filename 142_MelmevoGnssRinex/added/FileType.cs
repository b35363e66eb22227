namespace Melmevo.Gnss.Rinex;

/// <summary>
/// RINEX file types, valued by the type letter in column 21 of the version line.
/// </summary>
public enum FileType : ushort
{
    Unknown = 0,
    Observation = 'O',
    Navigation = 'N',
    NAVIGATION = Navigation,
    GlonassNavigationMessage = 'G',
    Meteorological = 'M',
}
