namespace Melmevo.Gnss.Rinex.V4.GPS;

/// <summary>
/// A GPS LNAV ephemeris record.
/// </summary>
public class GpsLNavNavigationMessageRecord : NavigationMessageRecord
{
    public double IssueOfDataEphemeris;
    public double C_rs;
    public double Delta_n;
    public double M0;
    public double C_uc;
    public double E_Eccentricity;
    public double C_us;
    public double SquareRootA;
    public double TimeOfEphemeris;
    public double C_ic;
    public double BigOmega0;
    public double C_is;
    public double I0;
    public double C_rc;
    public double Omega;
    public double BigOmegaDot;
    public double IDOT;
    public double CodesOnL2;
    public double GpsWeekNumberContinuous;
    public double L2PDataFlag;
    public double SvAccuracy;
    public int SvHealth;
    public double TGD;
    public double IssueOfDataClock;
    public double TransmitionTimeOfMessage;
    public double FitInterval;

    /// <summary>Transmission time of message [s of GPS week].</summary>
    public double TransmissionTime
    {
        get => TransmitionTimeOfMessage;
        set => TransmitionTimeOfMessage = value;
    }
}
