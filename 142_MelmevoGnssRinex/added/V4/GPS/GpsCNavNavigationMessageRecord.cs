namespace Melmevo.Gnss.Rinex.V4.GPS;

/// <summary>
/// A GPS CNAV ephemeris record.
/// </summary>
public class GpsCNavNavigationMessageRecord : NavigationMessageRecord
{
    public double A_Dot;
    public double C_rs;
    public double Delta_n;
    public double M0;
    public double C_uc;
    public double E_Eccentricity;
    public double C_us;
    public double SquareRootA;
    public double T_op;
    public double C_ic;
    public double BigOmega0;
    public double C_is;
    public double I0;
    public double C_rc;
    public double Omega;
    public double BigOmegaDot;
    public double IDOT;
    public double Delta_n0_dot;
    public int URAI_NED0;
    public double URAI_NED1;
    public double URAI_ED;
    public int SvHealth;
    public double TGD;
    public double URAI_NED2;
    public double ISC_L1CA;
    public double ISC_L2C;
    public double ISC_L5I5;
    public double ISC_L5Q5;
    public double TransmitionTimeOfMessage;
    public double GpsWeekNumberContinuous;
}
