namespace Melmevo.Gnss.Rinex.V4;

/// <summary>
/// Record kinds of a version 4 navigation file (the word after '&gt;').
/// </summary>
public enum NavigationDataRecordType
{
    EPH,
    Ephemeris = EPH,
    STO,
    EOP,
    ION,
}
