namespace Melmevo.Gnss.Rinex.V4;

/// <summary>
/// Navigation message kinds of a version 4 record.
/// </summary>
public enum NavigationMessageType
{
    LNAV,
    CNAV,
    CNV2,
}
