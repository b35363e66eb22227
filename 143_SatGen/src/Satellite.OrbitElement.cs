/*
 * Propagates one satellite from fixed orbital elements to an Earth-fixed position, and on request
 * velocity and acceleration, with periodic corrections to radius, argument of latitude and
 * inclination. The constructor copies the elements and precomputes every time-independent factor.
 * ComputeStateVectors then only advances the mean anomaly, solves Kepler's equation and rotates
 * the result into the Earth-fixed frame. The AccuracyLevel argument decides how far this goes and
 * what clockOffset and the second tuple item hold.
 */
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;

/// <summary>
/// Provides a concrete implementation of the <see cref="Satellite"/> class.
/// </summary>
internal sealed class KeplerianSatellite : Satellite
{
    private readonly double AmplitudeOfSineTermCos2WpwrWT;
    private readonly double AmplitudeOfCosineTermSinECos2WpwrWT;
    private readonly double AmplitudeOfCosineTermSin2WpwrWT;
    private readonly double MeanMotion;
    private readonly double SqrtEofCosE;
    private readonly double RateOfOrbitalNodeLongitudeRightAscension;
    private readonly double SqrtEsqd;

    public KeplerianSatellite(KeplerianElements ke)
    {
        // Object initializers run after this constructor, so setting these init properties there
        // would leave the precomputed fields below describing the old elements.
        this.Epoch = ke.Epoch;
        this.Eccentricity = ke.Eccentricity;
        this.SemiMajorAxis = ke.SemiMajorAxis;
        this.Inclination = ke.Inclination;
        this.LongitudeOfAscendingNode = ke.LongitudeOfAscendingNode;
        this.ArgumentOfPerigee = ke.ArgumentOfPerigee;
        this.MeanAnomaly = ke.MeanAnomaly;

        var iota = this.Inclination;
        (var siniota, var cosiota) = SinCos(iota);
        var smsiniota = 2 * siniota * cosiota;

        this.MeanMotion = OrbitalMechanics.SemiMajorAxisToMeanMotion(this.SemiMajorAxis);
        // SqrtEofCosE turns eccentric anomaly into true anomaly through the half-angle tangent;
        // for e = 0.6 it is sqrt(1.6/0.4) = 2, and for e = 0 it is 1. Eccentricity must stay below
        // 1 for this factor and SqrtEsqd to be finite and real.
        this.SqrtEofCosE = Math.Sqrt((1 + this.Eccentricity) / (1 - this.Eccentricity));
        this.SqrtEsqd = Math.Sqrt(1 - (this.Eccentricity * this.Eccentricity));

        var enn = Math.Sin(2 * this.ArgumentOfPerigee);
        // dfi1 is the semi-latus rectum a(1−e²); dfi scales with the square of the datum
        // semi-major axis over it, and every correction amplitude below is proportional to dfi.
        var dfi1 = SemiMajorAxis * (1 - (this.Eccentricity * this.Eccentricity));
        var dfi2 = GeodeticDatum.SemiMajorAxis / dfi1;
        var dfi = IntConstants.ewm(27) * dfi2 * dfi2;

        this.AmplitudeOfSineTermCos2WpwrWT = IntConstants.ewm(0) * dfi * SqrtEsqd * enn * siniota * siniota;
        this.AmplitudeOfCosineTermSinECos2WpwrWT = IntConstants.ewm(28) * dfi * ((IntConstants.ewm(29) * cosiota * cosiota) - 1.0);
        this.AmplitudeOfCosineTermSin2WpwrWT = IntConstants.ewm(28) * dfi * smsiniota * enn;
        // Subtracting the datum's angular velocity makes the node longitude drift in the
        // Earth-fixed frame, so the rotated position comes out in ECEF.
        this.RateOfOrbitalNodeLongitudeRightAscension = (IntConstants.ewm(30) * dfi * this.MeanMotion * cosiota) - GeodeticDatum.AngularVelocity;
    }

    internal override Datum GeodeticDatum => Datum.WGS84;

    /// <inheritdoc/>
    public override ConstellationType ConstellationType => ConstellationType.Unknown;

    /// <summary>
    /// Gets the semi-major axis.
    /// </summary>
    public double SemiMajorAxis { get; init; }

    /// <summary>
    /// Gets the longitude of the ascending node.
    /// </summary>
    public double LongitudeOfAscendingNode { get; init; }

    /// <summary>
    /// Gets the mean anomaly.
    /// </summary>
    public double MeanAnomaly { get; init; }

    /// <summary>
    /// Gets the orbit inclination angle.
    /// </summary>
    public double Inclination { get; init; }

    /// <summary>
    /// Gets the argument of perigee.
    /// </summary>
    public double ArgumentOfPerigee { get; init; }

    /// <summary>
    /// Gets the eccentricity.
    /// </summary>
    public double Eccentricity { get; init; }

    /// <summary>
    /// Gets the reference time.
    /// </summary>
    public GnssTime Epoch { get; init; }

    /// <inheritdoc/>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal override (Ecef Ecef, Vector3D dEcef_Dt) ComputeStateVectors(in GnssTime requiredSignalTime, in double dt, AccuracyLevel what, out double clockOffset)
    {
        // Compute time since the reference epoch
        var t = (requiredSignalTime - this.Epoch).Seconds + dt;
        // t is seconds since Epoch plus dt, which SatelliteGeometry passes as minus a value
        // proportional to the current range estimate.
        var revTime = this.MeanMotion * t;
        var mVal = FastMath.NormalizeRadiansPi(this.MeanAnomaly + revTime);
        var uk = OrbitalMechanics.InverseKepler(ref mVal, Eccentricity, out var dMd_MeanAnomaly, out var Rk);
        // vk is the true anomaly plus the argument of perigee, i.e. the argument of latitude; with
        // e = 0 it is just uk plus the argument of perigee.
        var vk = (2 * Math.Atan(this.SqrtEofCosE * Math.Tan(0.5 * uk))) + this.ArgumentOfPerigee;
        var rk = SemiMajorAxis * Rk;

        (var sinV2k, var cosV2k) = SinCos(vk + vk);
        // The corrections use twice the argument of latitude: dVd_MeanAnomaly becomes the
        // corrected argument of latitude, rk the corrected radius, and the inclination gets its
        // own term.
        var dVd_MeanAnomaly = vk + (AmplitudeOfCosineTermSinECos2WpwrWT * cosV2k);
        rk += this.AmplitudeOfSineTermCos2WpwrWT * sinV2k;

        (var sinIk, var cosIk) = SinCos(this.Inclination + (AmplitudeOfCosineTermSin2WpwrWT * sinV2k));

        (var sinVk, var cosVk) = SinCos(dVd_MeanAnomaly);

        var xpk = rk * cosVk;
        var ypk = rk * sinVk;

        (var sinOmegak, var cosOmegak) = SinCos(this.LongitudeOfAscendingNode + (this.RateOfOrbitalNodeLongitudeRightAscension * t));

        var ypkTimesCosIk = ypk * cosIk;
        // The in-plane point is rotated by the corrected inclination and the drifted node
        // longitude.
        var x = (xpk * cosOmegak) - (ypkTimesCosIk * sinOmegak);
        var y = (xpk * sinOmegak) + (ypkTimesCosIk * cosOmegak);
        var z = ypk * sinIk;

        if (what >= AccuracyLevel.ComputeVelocity)
        {
            // dUk is the rate of the argument of latitude, n·sqrt(1−e²)/Rk²; for a circular orbit
            // with Rk = 1 it equals the mean motion.
            var whatRk = this.MeanMotion / Rk;
            var dUk = whatRk * SqrtEsqd / Rk;
            var dUkCorrected = dUk;
            var dIk = 0.0;
            var dRk = SemiMajorAxis * whatRk * dMd_MeanAnomaly;
            // Differentiating each twice-angle correction brings a factor of 2·dUk into the
            // inclination, argument and radius rates.
            var twiceDUk = dUk + dUk;
            dIk += twiceDUk * AmplitudeOfCosineTermSin2WpwrWT * cosV2k;
            dUkCorrected -= twiceDUk * AmplitudeOfCosineTermSinECos2WpwrWT * sinV2k;
            dRk += twiceDUk * AmplitudeOfSineTermCos2WpwrWT * cosV2k;

            var rkTimesDUk = rk * dUkCorrected;
            var dXpk = (dRk * cosVk) - (rkTimesDUk * sinVk);
            var dYpk = (dRk * sinVk) + (rkTimesDUk * cosVk);

            var sinOmegakCosIk = sinOmegak * cosIk;
            var cosOmegakCosIk = cosOmegak * cosIk;
            var xpkTimesRate = xpk * RateOfOrbitalNodeLongitudeRightAscension;
            var dIkTimesSinIk = dIk * sinIk;

            // The rotation is differentiated as well, so the node rate and the inclination rate
            // appear alongside the in-plane rates.
            var xDot = (dXpk * cosOmegak) - (xpkTimesRate * sinOmegak) - (dYpk * sinOmegakCosIk) - (ypk * ((RateOfOrbitalNodeLongitudeRightAscension * cosOmegakCosIk) - (dIkTimesSinIk * sinOmegak)));
            var yDot = (dXpk * sinOmegak) + (xpkTimesRate * cosOmegak) + (dYpk * cosOmegakCosIk) - (ypk * ((RateOfOrbitalNodeLongitudeRightAscension * sinOmegakCosIk) + (dIkTimesSinIk * cosOmegak)));
            var zDot = (dYpk * sinIk) + (ypk * dIk * cosIk);
            var ecef = new Ecef(x, y, z, xDot, yDot, zDot);

            // clockOffset is a constant times the dot product of position and velocity, so it is
            // only set once velocity exists and is 0 at position level.
            clockOffset = IntConstants.ewm(32) * ((x * xDot) + (y * yDot) + (z * zDot));
            if (what >= AccuracyLevel.ComputeAcceleration)
            {
                var rk2 = rk * rk;
                var rk3 = rk * rk2;
                var datumAxis2 = GeodeticDatum.SemiMajorAxis * GeodeticDatum.SemiMajorAxis;
                var oblatenessTerm = IntConstants.ewm(33) * GeodeticDatum.GM * datumAxis2 / (rk2 * rk3);
                var centralTerm = -GeodeticDatum.GM / rk3;
                var zTerm = IntConstants.ewm(29) * z * z / rk2;
                var planeFactor = centralTerm + (oblatenessTerm * (1 - zTerm));
                // Besides the central and oblateness terms, x and y gain rotating-frame terms from
                // the angular velocity: twice the velocity component and the centrifugal part.
                var xDDot = (planeFactor * x) + (GeodeticDatum.AngularVelocity * (yDot + yDot + (x * GeodeticDatum.AngularVelocity)));
                var yDDot = (planeFactor * y) - (GeodeticDatum.AngularVelocity * (xDot + xDot - (y * GeodeticDatum.AngularVelocity)));
                var zDDot = (centralTerm + (oblatenessTerm * (IntConstants.ewm(34) - zTerm))) * z;
                var acceleration = new Vector3D(xDDot, yDDot, zDDot);

                return (ecef, acceleration);
            }

            // At velocity level the second item is Vector3D.Empty; acceleration is filled only at
            // ComputeAcceleration.
            return (ecef, Vector3D.Empty);
        }

        clockOffset = 0;
        return (new Ecef(x, y, z), Vector3D.Empty);
    }

    /// <inheritdoc/>
    internal override Satellite CloneSatellite()
    {
        // The member-wise copy carries the precomputed fields along, so the clone needs no
        // recomputation.
        var value = (KeplerianSatellite)this.MemberwiseClone();

        return value;
    }

    /// <summary>
    /// This type reports no clock bias at any time.
    /// </summary>
    internal override double ComputeClockBias(GnssTime tr) => 0;
}
