namespace Melmevo.Gnss.Rinex.V4.GPS;

/// <summary>
/// A GPS CNAV-2 ephemeris record: the CNAV fields and the L1C inter-signal corrections.
/// </summary>
public class GpsCNv2NavigationMessageRecord : GpsCNavNavigationMessageRecord
{
    public double ISC_L1Cd;
    public double ISC_L1Cp;
}
