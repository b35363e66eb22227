using System;
using Melmevo.Geodetics;

/// <summary>
/// Orbit computations shared by the satellite models: Kepler's equation, the mean motion of an orbit, and the
/// rotation of a vector by the Earth's turn during the signal's travel.
/// </summary>
public static class OrbitalMechanics
{
    /// <summary>The Earth's gravitational constant GM [m^3/s^2] of the GPS interface specification.</summary>
    private const double EarthGM = 3.986005e14;

    private const int MaxIterations = 20;
    private const double Tolerance = 1e-15;

    /// <summary>
    /// Solves Kepler's equation M = E - e sin E for the eccentric anomaly E (Newton's method), and gives
    /// e sin E and 1 - e cos E at the solution.
    /// </summary>
    internal static double InverseKepler(ref double meanAnomaly, ref double eccentricity, ref double eSinE, ref double oneMinusECosE)
    {
        double e = eccentricity;
        double anomaly = InverseKepler(ref meanAnomaly, e, out double sinTerm, out double cosTerm);
        eSinE = sinTerm;
        oneMinusECosE = cosTerm;
        return anomaly;
    }

    /// <summary>
    /// Solves Kepler's equation M = E - e sin E for the eccentric anomaly E (Newton's method), and gives
    /// e sin E and 1 - e cos E at the solution.
    /// </summary>
    internal static double InverseKepler(ref double meanAnomaly, double eccentricity, out double eSinE, out double oneMinusECosE)
    {
        double anomaly = meanAnomaly;
        for (int i = 0; i < MaxIterations; i++)
        {
            double step = (anomaly - eccentricity * Math.Sin(anomaly) - meanAnomaly) / (1 - eccentricity * Math.Cos(anomaly));
            anomaly -= step;
            if (Math.Abs(step) < Tolerance)
            {
                break;
            }
        }

        eSinE = eccentricity * Math.Sin(anomaly);
        oneMinusECosE = 1 - eccentricity * Math.Cos(anomaly);
        return anomaly;
    }

    /// <summary>The WGS 84 equatorial radius [m], from which a circular orbit's height is measured.</summary>
    private const double EarthEquatorialRadius = 6378137.0;

    /// <summary>
    /// The period T = 2 pi sqrt(a^3 / GM) [s] of a circular orbit at the height [m] above the equatorial
    /// radius; GM is the Earth's unless another is given.
    /// </summary>
    public static double GetOrbitalPeriod(ref double height, double? gravitationalParameter)
        => GetOrbitalPeriodOfAxis(EarthEquatorialRadius + height, gravitationalParameter);

    /// <summary>The period T = 2 pi sqrt(a^3 / GM) [s] of the orbit that the elements describe.</summary>
    public static double GetOrbitalPeriod(KeplerianElements elements, double? gravitationalParameter)
        => GetOrbitalPeriodOfAxis(elements.SemiMajorAxis, gravitationalParameter);

    private static double GetOrbitalPeriodOfAxis(double semiMajorAxis, double? gravitationalParameter)
        => 2 * Math.PI * Math.Sqrt(semiMajorAxis * semiMajorAxis * semiMajorAxis / (gravitationalParameter ?? EarthGM));

    /// <summary>The mean motion n = sqrt(GM / a^3) [rad/s] of an orbit with the semi-major axis a [m].</summary>
    public static double SemiMajorAxisToMeanMotion(double semiMajorAxis)
        => Math.Sqrt(EarthGM / (semiMajorAxis * semiMajorAxis * semiMajorAxis));

    /// <summary>
    /// The vector rotated about the Earth's axis by the angle whose sine and cosine are given (the Earth's turn
    /// while the signal travels), as the receiver's frame sees it.
    /// </summary>
    internal static Vector3D EcefToEci(in Vector3D vector, in double sin, in double cos)
        => new Vector3D(cos * vector.X + sin * vector.Y, cos * vector.Y - sin * vector.X, vector.Z);
    /// <summary>The semi-major axis a = (GM / n^2)^(1/3) [m] of an orbit with the mean motion n [rad/s].</summary>
    public static double MeanMotionToSemiMajorAxis(double meanMotion)
        => Math.Pow(EarthGM / (meanMotion * meanMotion), 1.0 / 3.0);

    /// <summary>
    /// The longitude [rad, 0..2 pi) of the J2000 frame's x axis (the vernal equinox) at the epoch: minus the
    /// Greenwich mean sidereal time (IAU 1982, 280.46061837 deg + 360.98564736629 deg a day from J2000).
    /// </summary>
    public static double GetJ2000OriginLongitude(GnssTime epoch)
    {
        DateTime utc = epoch.UtcTime();
        double daysFromJ2000 = (utc - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays;
        double gmstDegrees = (280.46061837 + 360.98564736629 * daysFromJ2000) % 360.0;
        double longitude = -gmstDegrees * Math.PI / 180.0;
        return (longitude % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
    }
}
