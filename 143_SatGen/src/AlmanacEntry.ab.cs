/*
 * Propagates the Keplerian orbit to an Earth-fixed position at a requested time, optionally adding
 * velocity and acceleration, and evaluates the clock polynomial. ComputeStateVectors measures
 * elapsed seconds from the epoch built from WeekNumber and TimeOfEphemeris and solves Kepler's
 * equation. It then applies optional second-harmonic corrections and rotates the orbit-plane point
 * by inclination and an Earth-rotation-adjusted node angle. The AccuracyLevel argument chooses how
 * far it goes: position only, then velocity with the relativistic term, then acceleration. It
 * depends on the caches kept current by the property setters.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;
using static System.Math;
using static System.Runtime.CompilerServices.MethodImplOptions;

[DebuggerDisplay("ID={Id} {ConstellationType} {OrbitType} {IsEnabled ? string.Empty : \"Disabled\", nq}")]
sealed partial class AlmanacEntry : Satellite
{
    /// <summary>
    /// These are derived values kept current by the Eccentricity, Inclination and SemiMajorAxis
    /// setters. semiMajorAxisRoot is the stored input and the rest are caches.
    /// </summary>
    double
        semiMajorAxisRoot,
        semiMajorAxis,
        axisDelta,
        meanMotion,
        eccentricity,
        eccentricityFactor,
        eccentricityRoot,
        inclination,
        inclinationSine,
        inclinationCosine,
        perigeeArgument;

    bool hasHarmonics;

    double
        latitudeCosine,
        latitudeSine,
        radiusCosine,
        radiusSine,
        inclinationCosineTerm,
        inclinationSineTerm;

    double[]
        coefficients,
        secondaryCoefficients;

    public const double MediumOrbitRadius = 27906100;

    public const double GeoOrbitRadius = 42162200;

    double
        rightAscensionAtEpoch,
        meanAnomalyAtEpoch,
        meanMotionDelta,
        auxiliaryValue,
        inclinationRate,
        rightAscensionRate;

    int
        dataIssue,
        healthCode,
        timeOfEphemeris,
        weekNumber,
        accuracyIndex;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal override (Ecef, Vector3D) ComputeStateVectors(in GnssTime time, in double timeOffset, AccuracyLevel accuracy, out double relativisticCorrection)
    {
        // timeOffset shifts only the propagation time. ComputeClockBias measures from the same
        // epoch without it.
        var epoch = GnssTime.FromBeiDou(WeekNumber, TimeOfEphemeris);
        var elapsed = (time - epoch).Seconds + timeOffset;

        var correctedMeanMotion = meanMotion + MeanMotionDelta;
        var meanAnomaly = FastMath.NormalizeRadiansPi(MeanAnomalyAtEpoch + correctedMeanMotion * elapsed);
        var eccentricityValue = Eccentricity;
        var eccentricSine = 0.0;
        var orbitFactor = 0.0;
        // InverseKepler returns the eccentric anomaly and fills eccentricSine and orbitFactor
        // through ref. orbitFactor scales the semi-major axis to the current radius and later
        // divides the rates.
        var eccentricAnomaly = OrbitalMechanics.InverseKepler(ref meanAnomaly, ref eccentricityValue, ref eccentricSine, ref orbitFactor);

        // The tangent/arctangent pair with eccentricityFactor turns the eccentric anomaly into an
        // orbit-plane angle. Adding perigeeArgument gives the argument of latitude that the
        // harmonics and the rotation use.
        var latitude = IntConstants.GetDouble(26) * Atan(eccentricityFactor * Tan(IntConstants.GetDouble(31) * eccentricAnomaly)) + perigeeArgument;
        var radius = semiMajorAxis * orbitFactor;

        var inclinationSin = inclinationSine;
        var inclinationCos = inclinationCosine;
        var harmonicSin = 0.0;
        var harmonicCos = 0.0;

        // With no inclination rate and no harmonics, this block is skipped and the sine and cosine
        // cached by the Inclination setter are used as they are.
        if (InclinationRate != 0 || hasHarmonics)
        {
            var correctedInclination = inclination + InclinationRate * elapsed;
            if (hasHarmonics)
            {
                (harmonicSin, harmonicCos) = SinCos(latitude + latitude);
                latitude += LatitudeSineAmplitude * harmonicSin + LatitudeCosineAmplitude * harmonicCos;
                radius += RadiusSineAmplitude * harmonicSin + RadiusCosineAmplitude * harmonicCos;
                correctedInclination += InclinationSineAmplitude * harmonicSin + InclinationCosineAmplitude * harmonicCos;
            }

            (inclinationSin, inclinationCos) = SinCos(correctedInclination);
        }

        var (latitudeSin, latitudeCos) = SinCos(latitude);
        var orbitalX = radius * latitudeCos;
        var orbitalY = radius * latitudeSin;
        // The node angle is taken in the Earth-fixed frame: Earth rotation over elapsed plus
        // TimeOfEphemeris seconds is subtracted from the epoch right ascension.
        var (nodeSin, nodeCos) = SinCos(FastMath.NormalizeRadiansPi(RightAscensionAtEpoch - GeodeticDatum.AngularVelocity * (elapsed + TimeOfEphemeris) + RightAscensionRate * elapsed));

        // Rotates the orbit-plane point by inclination and then by the node angle into Earth-fixed
        // x, y and z.
        var projectedY = orbitalY * inclinationCos;
        var x = orbitalX * nodeCos - projectedY * nodeSin;
        var y = orbitalX * nodeSin + projectedY * nodeCos;
        var z = orbitalY * inclinationSin;

        if (accuracy >= AccuracyLevel.Velocity)
        {
            // The eccentric-anomaly rate is corrected mean motion divided by orbitFactor, and the
            // latitude and radius rates follow from it.
            var eccentricAnomalyRate = correctedMeanMotion / orbitFactor;
            var baseLatitudeRate = eccentricAnomalyRate * eccentricityRoot / orbitFactor;
            var latitudeRate = baseLatitudeRate;
            var inclinationRateValue = InclinationRate;
            var radiusRate = semiMajorAxis * eccentricAnomalyRate * eccentricSine;

            if (hasHarmonics)
            {
                // The factor of two comes from differentiating terms whose argument is twice the
                // latitude.
                var doubleRate = baseLatitudeRate + baseLatitudeRate;
                inclinationRateValue += doubleRate * (InclinationSineAmplitude * harmonicCos - InclinationCosineAmplitude * harmonicSin);
                latitudeRate += doubleRate * (LatitudeSineAmplitude * harmonicCos - LatitudeCosineAmplitude * harmonicSin);
                radiusRate += doubleRate * (RadiusSineAmplitude * harmonicCos - RadiusCosineAmplitude * harmonicSin);
            }

            // The node rate is taken relative to the rotating Earth, matching the node angle
            // above.
            var nodeRate = RightAscensionRate - GeodeticDatum.AngularVelocity;
            var tangentialRate = radius * latitudeRate;
            var orbitalXRate = radiusRate * latitudeCos - tangentialRate * latitudeSin;
            var orbitalYRate = radiusRate * latitudeSin + tangentialRate * latitudeCos;
            var nodeSinInclinationCos = nodeSin * inclinationCos;
            var nodeCosInclinationCos = nodeCos * inclinationCos;
            var nodeTermX = orbitalX * nodeRate;
            var inclinationTerm = inclinationRateValue * inclinationSin;

            var vx = orbitalXRate * nodeCos - nodeTermX * nodeSin - orbitalYRate * nodeSinInclinationCos - orbitalY * (nodeRate * nodeCosInclinationCos - inclinationTerm * nodeSin);
            var vy = orbitalXRate * nodeSin + nodeTermX * nodeCos + orbitalYRate * nodeCosInclinationCos - orbitalY * (nodeRate * nodeSinInclinationCos + inclinationTerm * nodeCos);
            var vz = orbitalYRate * inclinationSin + orbitalY * inclinationRateValue * inclinationCos;

            var position = new Ecef(x, y, z, vx, vy, vz);
            // The correction is proportional to the dot product of position and velocity, so it is
            // only nonzero when velocity is computed.
            relativisticCorrection = IntConstants.GetDouble(32) * (x * vx + y * vy + z * vz);

            if (accuracy >= AccuracyLevel.Acceleration)
            {
                var radiusSquared = radius * radius;
                var radiusCubed = radius * radiusSquared;
                var equatorialRadiusSquared = GeodeticDatum.SemiMajorAxis * GeodeticDatum.SemiMajorAxis;
                // Acceleration combines point-mass gravity with an oblateness term scaled by the
                // equatorial radius squared over r^5. The angularVelocity terms add rotating-frame
                // effects from velocity and position.
                var oblatenessTerm = IntConstants.GetDouble(33) * GeodeticDatum.GM * equatorialRadiusSquared / (radiusSquared * radiusCubed);
                var gravityTerm = -GeodeticDatum.GM / radiusCubed;
                var zRatio = IntConstants.GetDouble(29) * z * z / radiusSquared;
                var horizontalTerm = gravityTerm + oblatenessTerm * (1 - zRatio);
                var angularVelocity = GeodeticDatum.AngularVelocity;

                var ax = horizontalTerm * x + angularVelocity * (vy + vy + x * angularVelocity);
                var ay = horizontalTerm * y - angularVelocity * (vx + vx - y * angularVelocity);
                var az = (gravityTerm + oblatenessTerm * (IntConstants.GetDouble(34) - zRatio)) * z;

                return (position, new Vector3D(ax, ay, az));
            }

            return (position, Vector3D.Empty);
        }

        // Position-only requests return no velocity, an empty acceleration and a zero correction.
        relativisticCorrection = 0;
        return (new Ecef(x, y, z), Vector3D.Empty);
    }

    internal override double ComputeClockBias(GnssTime time)
    {
        var epoch = GnssTime.FromBeiDou(WeekNumber, TimeOfEphemeris);
        var elapsed = (time - epoch).Seconds;
        // This is the Horner form of bias + drift * t + rate * t^2. Example: bias 1e-4, drift
        // 1e-9, rate 0 and t = 1000 s give 1.01e-4.
        return ClockBias + elapsed * (ClockDrift + elapsed * ClockDriftRate);
    }

    /// <summary>
    /// Every clock term on the returned copy is zero, so its ComputeClockBias gives 0 at any time.
    /// </summary>
    internal override Satellite WithSignal(SatelliteStatus status)
    {
        var copy = (AlmanacEntry)base.WithSignal(status);
        copy.ClockBias = 0;
        copy.ClockDrift = 0;
        copy.ClockDriftRate = 0;
        return copy;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the Coefficients and SecondaryCoefficients arrays are shared
    /// with the original.
    /// </summary>
    internal override Satellite CloneSatellite() => (AlmanacEntry)MemberwiseClone();
}
