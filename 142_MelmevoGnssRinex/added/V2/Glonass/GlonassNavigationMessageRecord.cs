namespace Melmevo.Gnss.Rinex.V2.Glonass;

/// <summary>
/// A GLONASS ephemeris: epoch (UTC), clock terms and PZ-90 position [km], velocity [km/s] and acceleration [km/s2].
/// </summary>
public class GlonassNavigationMessageRecord
{
    public int SlotNumber { get; set; }
    public DateTime Epoch { get; set; }
    public double SvClockBias { get; set; }
    public double RelativeFrequencyBias { get; set; }
    public double MessageFrameTime { get; set; }
    public double X { get; set; }
    public double XVelocity { get; set; }
    public double XAcceleration { get; set; }
    public int Health { get; set; }
    public double Y { get; set; }
    public double YVelocity { get; set; }
    public double YAcceleration { get; set; }
    public int FrequencyNumber { get; set; }
    public double Z { get; set; }
    public double ZVelocity { get; set; }
    public double ZAcceleration { get; set; }
    public double AgeOfOperation { get; set; }
}
